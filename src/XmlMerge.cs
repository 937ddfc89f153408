	using Valdafen;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Xml.Linq;

	/// <summary>
	/// Exposes Xml Merge Methods
	/// </summary>
	public class XmlMerge : BaseFileOps
	{
		// Fields
		private Manager m;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="man"></param>
		public XmlMerge(Manager man) { m = man; }

		/// <summary>
		/// Merges all xml files
		/// </summary>
		public async Task Merge(string outFile)
		{
			// Start with first doc
			int count = m.InputItems.Count;

			// Verify
			Assertions.IsTrue(count > 1, "At least two input files must be selected to merge.");

			// First Doc
			var orig = await this.FileIntoDoc(m.InputItems[0]);
			// The first document's root name becomes the root of the merged output.
			var merged = orig;

			// Iterate
			for (var i = 1; i < count; i++)
			{
				// File
				var file = m.InputItems[i];
				var d = await this.FileIntoDoc(file);

				// Join
				try
				{
					// The option is cast directly, so a missing or non-bool value throws and is
					// reported as a merge failure.
					if ((bool)m.Opzz["RemoveDups"])
						merged = Union(merged, d);
					else
						merged = Concat(merged, d);
				}
				catch (Exception e)
				{
					Logger.LogWeb(4, e.ToString());
					// The error is logged before the throw so the full exception is kept.
					Assertions.Throw("File cannot be merged:" + Path.GetFileName(file) + " Error:" + e.Message);
				}
			}

			// Save 
			await this.SaveDocInFile(outFile, merged);
		}

		/// <summary>
		/// Saves doc in file
		/// </summary>
		/// <param name="outFile"></param>
		/// <param name="doc"></param>
		/// <returns></returns>
		public async Task SaveDocInFile(string outFile, XDocument doc)
		{
			// Saves synchronously despite the async signature.
			doc.Save(outFile);
		}


		/// <summary>
		/// Converts File into XDoc
		/// </summary>
		/// <param name="f"></param>
		/// <returns></returns>
		public async Task<XDocument> FileIntoDoc(string f)
		{
			var doc = new XDocument();

			// Try Reading first file into XDoc
			try
			{ doc = XDocument.Load(this.ReadStream(f)); }
			catch (Exception e)
			{
				// On failure this throws, so the empty document is never returned.
				Assertions.Throw("Incorrect incoming XML file:" + Path.GetFileName(f) + " Error:" + e.Message);
			}

			return doc;
		}

		/// <summary>
		/// Union
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public XDocument Union(XDocument a, XDocument b)
		{
			XmlComparer comparer = new XmlComparer();
			// With the comparer, elements it judges equal are kept once, from both files and
			// within each file.
			IEnumerable<XElement> result = a.Root.Elements().Union(b.Root.Elements(), comparer).Distinct(comparer);

			return new XDocument(
				  new XElement(a.Root.Name, a.Root.Attributes(), result)
			   );
		}

		/// <summary>
		/// Concat
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public XDocument Concat(XDocument a, XDocument b)
		{
			// All children are kept in order, duplicates included; the second root's name and
			// attributes are dropped.
			IEnumerable<XElement> result = a.Root.Elements().Concat(b.Root.Elements());

			return new XDocument(
				  new XElement(a.Root.Name, a.Root.Attributes(), result)
			   );
		}

		/// <summary>
		/// Formats file
		/// </summary>
		/// <param name="outFile"></param>
		/// <returns></returns>
		public async Task Format(string outFile)
		{
			// First Doc
			var orig = await this.FileIntoDoc(m.InputItems[0]);

			// Save 
			await this.SaveDocInFile(outFile, orig);
		}

	} // Cls
