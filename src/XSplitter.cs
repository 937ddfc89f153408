	using System;
	using System.Collections.Concurrent;
	using System.Text;
	using System.Xml.Linq;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading.Tasks;

	/// <summary>
	/// Exposes methods for XMLSplitter
	/// </summary>
	public class XSplitter : BaseFileOps, IRunnable
	{
		/// <summary>
		/// Passes the manager to the base, where the size setting is read through m.
		/// </summary>
		public XSplitter(Manager man) : base(man) { }

		/// <summary>
		/// Writes complete content to each file!
		/// </summary>
		/// <param name="dry"></param>
		/// <param name="sourceFile"></param>
		public void AsyncSplit(bool dry, string sourceFile)
		{
			// The file set and the message text are built but not returned, because this runs as a
			// fire-and-forget task.
			var fileSet = new FileSet();
			StringBuilder sb = new StringBuilder();

			// Read given xml file as doc
			XDocument mainDoc = new XDocument();
			// On a parse failure the error is reported and nothing is split.
			try { mainDoc = XDocument.Load(this.ReadStream(sourceFile)); }
			catch (Exception ex) { wrongFormat(sourceFile, ex, "XML"); return; }

			// Get file size	
			int size = 10;
			// The setting is in KB; for example, 10 gives a threshold of 10240.
			Assertions.IsTrue(int.TryParse(m.O<string>("byXFiles"), out size), "File size must be number !");

			// Convert To KB
			size = 1024 * size;

			// Generated File Contents
			var result = new ConcurrentDictionary<string, XmlFile>();

			// Root Element of Main Doc, its the container
			XElement root = mainDoc.Root;
			// Each part gets a copy of the source root's name and attributes, so every output file
			// is valid XML with the same container.
			Func<XmlFile> newXmlFile = () => { return new XmlFile(root.Name.ToString(), root.Attributes()); };

			// Identifier
			int n = 1;
			// The shared tag is appended to every name, so parts from one run belong together.
			var g = new Gen(); string tag = g.tag;

			// New Blank XMLFile to Store Content
			var file = newXmlFile();
			// n is incremented on each call, so the parts are numbered 1, 2, 3 in the order they
			// are named, for example "data_1_tag.xml".
			Func<string> newFileName = () => { return string.Format("{0}_{1}_{2}.xml", Path.GetFileNameWithoutExtension(sourceFile), n++, tag); };

			// Move one by one in root Element, checking the size constraint
			//  Split if Needed create New XMLFile and Save.
			foreach (XElement xe in root.Elements())
			{
				// Elements are added until the size reaches the limit; the part that crossed the
				// limit is then split further.
				file.document.Root.Add(xe);

				// Check the size constraint
				if (file.GetSize() >= size)
				{
					// Split Might Yield Multiple Smaller XMLFiles, which we add in the Result
					foreach (var r in file.Split(size))
					{
						// The dictionary is unordered, so writing by Keys may not follow the part
						// numbers.
						result.TryAdd(newFileName(), r);

						// Create new file to Add Next Element
						file = newXmlFile();
					}
				}
			}

			// Add Remaining File
			result.TryAdd(newFileName(), file);

			// Done, Save in Result Files
			String dir = Path.GetDirectoryName(sourceFile);
			// In a dry run only the names are reported and nothing is written.
			foreach (string k in result.Keys)
			{
				if (dry)
				{
					m.AppendResult(k);
					fileSet.Add(new FileSet("", k));
					sb.AppendFormat("\r\n {0} file will be created", k);
				}
				else
				{
					fileSet.Add(new FileSet(result[k].ToString(), k));
					WriteToFile(dir, k, result[k].ToString());
					sb.AppendFormat("\r\n {0} file created", k);
				}
			}
		}

		/// <summary>
		/// Returns fileset generated
		/// </summary>
		/// <param name="dry"></param>
		/// <param name="sourceFile"></param>
		/// <returns></returns>
		public FileSet Run(bool dry, string sourceFile)
		{
			// Returns immediately with an empty set; the results come only through the manager's
			// callbacks.
			Task.Factory.StartNew(() => this.AsyncSplit(dry, sourceFile));
			return new FileSet();
		}
	}
