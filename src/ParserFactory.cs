/*
 * Picks the IParser for an input path. A non-blank OverrideParser option is used as the key;
 * otherwise the key is the file extension, lower-cased and with its dot. An unknown key ends in an
 * assertion that names it.
 */
using Z.Y.Writers;
using Valdafen;
using ACH_Decomp;
using System.IO;
using System.Net.Http;

public class ParserFactory
	{
		Manager m;

		public ParserFactory(Manager m)
		{
			this.m = m;
		}

		public IParser CreateParser(string f)
		{
			IParser ret = null;
			string  extension = m.O<string>("OverrideParser");
			// Keys without a dot, such as ACH, bai, x12 or folders, cannot come from
			// Path.GetExtension here, so they are reached only through OverrideParser; ACH also
			// needs that exact case.
			if(string.IsNullOrWhiteSpace(extension))
			{
				extension = Path.GetExtension(f).ToLower();
			}

			switch (extension)
			{
				case "ACH":
					ret = new ACHMain(m, 1);
					break;
				case ".apkg":
					ret = new AnkiJalvoro(m);
					break;
				case "bai":
					ret = new Bai2(m);
					break;
				case ".qfx":
					ret = new Qfx(m);
					break;
				case ".cod":
					ret=new Coda(m);
					break;
				case ".md":
					ret = new Markdown2Anki(m);
					break;
				case "x12Element":
					ret = new X12Element(m);
					break;
				case "x12":
					ret = new X12(m);
					break;
				case "mt940":
					ret = new Mt940Flat(m);
					break;
				// Plain .txt files share CsvParser with .csv.
				case ".txt":
				case ".text":
					ret = new CsvParser(m);
					break;
				case ".tdms":
					ret = new Tdms(m);
					break;
				case ".xls":
					ret = new Xls(m);
					break;
				case "conn-str":
					ret = new ConnectionStringParser(m);
					break;
				case "folders":
					ret = new FolderParser(m);
					break;
				case ".mat":
					ret = new MatLabParser(m);
					break;
				case ".pipe":
					ret = new PipeParser(m);
					break;
				case ".csv":
					ret = new CsvParser(m);
					break;
				case ".tsv":
				case ".tab":
					ret = new TsvParser(m, null);
					break;
				case ".lvm":
					ret = new TsvParser(m, "***End_of_Header***");
					break;
				case ".xlsx":
					ret = new Xlsx(m);
					break;
				case ".docx":
					ret = new WordParser(m);
					break;
				case ".json":
					ret = new JsonIntoFlatData(m);
					break;
				case ".html":
				case ".htm":
					ret = new HtmlParser(m);
					break;
				case ".dbf":
					ret = new DbfParser(m);
					break;
				case ".vcf":
					ret = new VcfParser(m);
					break;
				case ".ics":
					ret = new iCalendarFlatData(m);
					break;
				case ".rss":
				case ".xml":
				case ".kml":
				case ".gpx":
				case ".xsd":
				case ".tcx":
				case ".xbel":
				case ".contact":
					ret= new XmlParser(m);
					break;
				// kml-Placemark reads only the given XPath into tables, while a .kml extension
				// goes through the general XmlParser.
				case "kml-Placemark":
					ret = new XpathToTables(m, new string[] { "/na:kml/na:Document/na:Placemark" });
					break;
				case ".opml":
					ret = new TagsToTables(m, new string[] { "outline" });
					break;

				// The IniParserV2 option chooses between Ini2 and Ini for .ini input.
				case ".ini":
					if (m.O<bool>("IniParserV2"))
						ret = new Ini2(m);
					else ret = new Ini(m);
					break;
				case ".qif":
					ret = new Qif(m);
					break;
				case ".wpt":
					ret = new Wpt(m);
					break;
				case ".sqlite":
					ret = new Sqlite(m);
					break;
				case ".accdb":
				case ".mdb":
					ret = new AccessMdb(m);
					break;
				case ".yml":
				case ".yaml":
					ret = new Yaml(m);
					break;
				case ".ofx":
					ret = new Ofx(m);
					break;
				case ".db":
					ret = new Paradox(m);
					break;

				default:
					Assertions.Throw(extension + " file type is not supported by this applicaiton.");
					break;
			}
			return ret;
		}
	}
