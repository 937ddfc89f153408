/*
 * Exercises the format converters end to end. Most tests build an input with TestSetup.File and
 * pass it to a converter's Convert, a splitter, a merger or a flattener. They then check the
 * resulting FileSet names and bodies, the Result text or the files written to disk, often by
 * parsing them back with Newtonsoft, XLinq or YamlDotNet. Round trips (JSON to XML and back, YAML
 * to JSON and back, YAML to XML and back) show that values survive both directions. Tests that
 * need a Manager get one from TestSetup.Init, register inputs in its InputItems and set options in
 * Opzz before the converter runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Newtonsoft.Json.Linq;
using Xunit;
using YamlDotNet.Serialization;

public class ConvertTests
{
    /// <summary>
    /// Used only where a converter must yield exactly one file; Single throws on zero or several
    /// files, which fails the test.
    /// </summary>
    static string Body(FileSet fs) => fs.files.Single().body;

    /// <summary>
    /// Deserializing without a target type makes mappings come back as Dictionary&lt;object,
    /// object&gt;, sequences as List&lt;object&gt; and scalars as strings, which is why the
    /// round-trip checks compare against "31" and not 31.
    /// </summary>
    static object Yaml(string text) => new DeserializerBuilder().Build().Deserialize(new StringReader(text));

    /// <summary>Runs the converter as the program does (ApCustomFileProc), dry, on the inputs.</summary>
    static Manager RunDry(ITextConvert c, params string[] inputs)
    {
        var ap = new ApCustomFileProc(Manager.getInstance(), "Convert", "", new IOptionSetter[0], c);
        var m = TestSetup.Init(ap);
        // Inputs are added to the manager only after construction, so the run finds them in
        // InputItems; the true passed to Run makes it a dry run, and the test reads the outcome
        // from m.Result.
        foreach (var f in inputs) m.InputItems.Add(f);
        ap.Run(m, true);
        return m;
    }

    /// <summary>Errors (0) when the XML is valid against the XSD text.</summary>
    static int Invalid(string xml, params string[] xsds)
    {
        // Each XSD is added with a null target namespace so the schema's own targetNamespace
        // applies; several schemas together let one use a type declared in another, as Shop uses
        // Money from Types.
        var s = new XmlReaderSettings { ValidationType = ValidationType.Schema };
        foreach (var x in xsds) s.Schemas.Add(null, XmlReader.Create(new StringReader(x)));
        int errors = 0;
        // Problems are counted through the handler instead of thrown, so a document with three
        // problems returns 3 and does not stop at the first.
        s.ValidationEventHandler += (o, e) => errors++;
        // The empty loop only drives the reader to the end, because validation happens as each
        // node is read.
        using (var r = XmlReader.Create(new StringReader(xml), s)) while (r.Read()) { }
        return errors;
    }

    [Fact]
    public void FormatJsonReindentsAndKeepsDateStrings()
    {
        // With Newtonsoft's default settings such a string is read as a DateTime, so the
        // exact-text check shows the formatter keeps it as written, milliseconds and Z included.
        var f = TestSetup.File("d.json", "{\"day\":\"2020-01-01T10:00:00.000Z\",\"n\":[1,2.5]}");
        var body = RunDry(new FormatJson(), f).Result.Trim();
        Assert.Contains("\"day\": \"2020-01-01T10:00:00.000Z\",", body);
        // A newline proves the one-line input was reindented, not passed through.
        Assert.Contains("\n", body);
        // Parsing the output back confirms that 2.5 is still a number.
        Assert.Equal(2.5, (double)JObject.Parse(body)["n"][1]);
    }

    [Fact]
    public void FormatXmlIndentsWithoutDeclaration()
    {
        var f = TestSetup.File("d.xml", "<?xml version=\"1.0\"?><a x=\"1\"><b>t</b><c/></a>");
        var fs = new FormatXml().Convert(f);
        // The output name drops the extension: "d.xml" becomes "d".
        Assert.Equal("d", fs.files[0].name);
        // The declaration is dropped, children are indented by two spaces, lines end in CRLF, and
        // the empty <c/> is written as <c />.
        Assert.Equal("<a x=\"1\">\r\n  <b>t</b>\r\n  <c />\r\n</a>", Body(fs));
    }

    [Fact]
    public void JsonToXmlAndBackKeepsTheValues()
    {
        var f = TestSetup.File("people.json", "{\"name\":\"Ann\",\"age\":31,\"tags\":[\"a\",\"b\"]}");
        var xml = new JsonToXml().Convert(f);
        var root = XElement.Parse(Body(xml));
        // The root element is named after the input file, so people.json gives <people>.
        Assert.Equal("people", root.Name.LocalName);
        Assert.Equal("Ann", root.Element("name").Value);

        // The XML from the first step is fed back under a new file name, and the resulting JSON
        // nests everything under a "people" key.
        var json = JObject.Parse(Body(new XmlToJson().Convert(TestSetup.File("people.xml", Body(xml)))));
        Assert.Equal("Ann", (string)json["people"]["name"]);
        // The number 31 comes back as the string "31", since XML text carries no type.
        Assert.Equal("31", (string)json["people"]["age"]);
        // The two-item tags array survives the trip as an array, in order.
        Assert.Equal(new[] { "a", "b" }, json["people"]["tags"].Select(t => (string)t));
    }

    [Fact]
    public void YamlToJsonAndBackKeepsTheValues()
    {
        var f = TestSetup.File("p.yaml", "name: Ann\nage: 31\ntags:\n  - a\n  - b\n");
        var json = Body(new YamlToJson().Convert(f));
        Assert.Equal("Ann", (string)JObject.Parse(json)["name"]);
        // With true the output is wrapped as a JavaScript assignment; line breaks are stripped
        // before the prefix check, so brace placement does not matter.
        Assert.StartsWith("var MyData ={", Body(new YamlToJson(true).Convert(f)).Replace("\r", "").Replace("\n", ""));

        // The JSON text from the first step is the input here, closing the YAML to JSON to YAML
        // loop.
        var yaml = new JsonToYaml().Convert(TestSetup.File("p.json", json));
        Assert.Equal("p", yaml.files[0].name);
        var d = (Dictionary<object, object>)Yaml(Body(yaml));
        Assert.Equal("Ann", d["name"]);
        // age was a YAML integer but reads back as "31", because the untyped deserializer returns
        // scalars as strings.
        Assert.Equal("31", d["age"]);
        Assert.Equal(new object[] { "a", "b" }, (List<object>)d["tags"]);
    }

    [Fact]
    public void YamlToXmlAndXmlToYamlNameEachOutputAfterItsInput()
    {
        var ann = TestSetup.File("ann.yaml", "name: Ann\ntags: [a, b]\nhome:\n  city: Rome\n");
        var bob = TestSetup.File("bob.yaml", "name: Bob\n");
        // Run the way the program runs it with two inputs, Result names one output per input, each
        // on a new line and starting with the input's base name and an underscore.
        var result = RunDry(new YamlToXml(Manager.getInstance()), ann, bob).Result;
        Assert.Contains("\r\nann_", result);
        Assert.Contains("\r\nbob_", result);

        // Convert is called directly on one file to inspect the XML shape: a YAML list becomes
        // repeated elements of the same name, and a nested mapping becomes nested elements.
        var root = XElement.Parse(Body(new YamlToXml(Manager.getInstance()).Convert(ann)));
        Assert.Equal("Ann", root.Element("name").Value);
        Assert.Equal(new[] { "a", "b" }, root.Elements("tags").Select(e => e.Value));
        Assert.Equal("Rome", root.Element("home").Element("city").Value);

        // root.ToString() carries no declaration; the output is named after the input's base name,
        // "ann".
        var yaml = new XmlToYaml().Convert(TestSetup.File("ann.xml", root.ToString()));
        Assert.Equal("ann", yaml.files[0].name);
        // The root element stays as the top key, so the values sit one level down under "root",
        // and the repeated tags elements come back as a list.
        var back = (Dictionary<object, object>)((Dictionary<object, object>)Yaml(Body(yaml)))["root"];
        Assert.Equal("Ann", back["name"]);
        Assert.Equal(new object[] { "a", "b" }, (List<object>)back["tags"]);
    }

    [Fact]
    public void MmToJsonEscapesNodeTextAndCountsChildren()
    {
        // TEXT holds XML-escaped quotes, a literal backslash and a &#10; newline, which tests
        // unescaping from XML and then escaping again for JSON.
        var f = TestSetup.File("plan.mm", "<map><node ID=\"n1\" TEXT=\"Say &quot;hi&quot;\">" +
            "<node ID=\"n2\" TEXT=\"a\\b&#10;c\"/><node ID=\"n3\" TEXT=\"x\"/></node></map>");
        // With false the output is plain JSON named plan.json; without it the output is a
        // JavaScript variable assignment.
        var fs = new MmToJson(TestSetup.Init(), false).Convert(f);
        Assert.Equal("plan.json", fs.files[0].name);
        var node = JObject.Parse(Body(fs))["Node"];
        Assert.Equal("Say \"hi\"", (string)node["text"]);
        // children is the count of direct child nodes, given as a string: n1 holds n2 and n3, so
        // "2".
        Assert.Equal("2", (string)node["children"]);
        // The newline becomes <br>, and the backslash survives as a single backslash once the JSON
        // is parsed.
        Assert.Equal("a\\b<br>c", (string)node["ChildNodes"][0]["text"]);

        var js = Body(new MmToJson(TestSetup.Init()).Convert(f));
        Assert.StartsWith("var  plan = ", js);
        // Skipping the 12 characters of the "var  plan = " prefix leaves JSON that parses on its
        // own; ChildNodes keeps document order, so index 1 is n3.
        Assert.Equal("n3", (string)JObject.Parse(js.Substring(12))["Node"]["ChildNodes"][1]["id"]);

        // A name with a space, a hyphen or a leading digit still gives a JavaScript name; date text stays as written.
        var d = TestSetup.File("2 my map-1.mm", "<map><node ID=\"n1\" TEXT=\"2020-01-01T10:00:00.000Z\"/></map>");
        // Spaces and hyphens become underscores and a leading digit gets an underscore in front:
        // "2 my map-1" gives "_2_my_map_1".
        Assert.StartsWith("var  _2_my_map_1 = ", Body(new MmToJson(TestSetup.Init()).Convert(d)));
        Assert.Contains("\"text\": \"2020-01-01T10:00:00.000Z\"", Body(new MmToJson(TestSetup.Init(), false).Convert(d)));
    }

    /// <summary>
    /// Shop uses the type Money without declaring it, so it compiles only together with Types; it
    /// covers a pattern, a required enumerated attribute, an unbounded repeat, an optional element
    /// and a second top-level element.
    /// </summary>
    const string Shop = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" +
        "<xs:element name='order'><xs:complexType><xs:sequence>" +
        "<xs:element name='id' type='xs:int'/>" +
        "<xs:element name='line' maxOccurs='unbounded'><xs:complexType><xs:sequence>" +
        "<xs:element name='sku'><xs:simpleType><xs:restriction base='xs:string'><xs:pattern value='[A-Z]{3}-\\d{2}'/></xs:restriction></xs:simpleType></xs:element>" +
        "<xs:element name='price' type='Money'/></xs:sequence>" +
        "<xs:attribute name='kind' use='required'><xs:simpleType><xs:restriction base='xs:string'>" +
        "<xs:enumeration value='new'/><xs:enumeration value='old'/></xs:restriction></xs:simpleType></xs:attribute>" +
        "</xs:complexType></xs:element>" +
        "<xs:element name='paid' type='xs:boolean' minOccurs='0'/></xs:sequence></xs:complexType></xs:element>" +
        "<xs:element name='note' type='xs:string'/></xs:schema>";

    /// <summary>
    /// Money accepts decimals above 10 and up to 20 inclusive, so a sample value of 10 or 0 would
    /// fail validation.
    /// </summary>
    const string Types = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:simpleType name='Money'>" +
        "<xs:restriction base='xs:decimal'><xs:minExclusive value='10'/><xs:maxInclusive value='20'/></xs:restriction></xs:simpleType></xs:schema>";

    [Fact]
    public void XmlFromXsdWritesASampleThatValidatesForEachTopElement()
    {
        var m = TestSetup.Init();
        var shop = TestSetup.File("shop.xsd", Shop);
        var types = TestSetup.File("types.xsd", Types);
        // Both schema files are registered as inputs before shop.xsd is converted, because
        // shop.xsd needs Money from types.xsd to compile.
        m.InputItems.Add(shop);
        m.InputItems.Add(types);

        var fs = new XmlFromXsd(m).Convert(shop);
        // One sample per top-level element, in schema order, each named input base name, element
        // name and _sample.
        Assert.Equal(new[] { "shop_order_sample", "shop_note_sample" }, fs.files.Select(f => f.name));
        // Each sample must produce zero problems when validated against both schemas.
        foreach (var f in fs.files) Assert.Equal(0, Invalid(f.body, Shop, Types));
        var order = XElement.Parse(fs.files[0].body);
        // The required kind attribute takes the first enumeration value, new.
        Assert.Equal("new", order.Element("line").Attribute("kind").Value);
        Assert.Matches("^[A-Z]{3}-[0-9]{2}$", order.Element("line").Element("sku").Value);

        // A schema file with no top-level element gives nothing, and says so.
        m.Result = "";
        // types.xsd declares only a simple type, so no file comes out; Result was cleared just
        // before, so the message check sees only this run.
        Assert.Empty(new XmlFromXsd(m).Convert(types).files);
        Assert.Contains("No data generated from types.xsd.", m.Result);
    }

    [Fact]
    public void XsdFromXmlInfersASchemaThatValidatesTheXml()
    {
        // Only the second order has a <note/>, so the inferred schema must allow note to be
        // missing; both id values are numeric.
        var xml = "<shop><order id='1'><sku>A1</sku><qty>2</qty></order><order id='2'><sku>B2</sku><qty>5</qty><note/></order></shop>";
        var fs = new XsdFromXml().Convert(TestSetup.File("shop.xml", xml));
        // The schema is named after the input's base name followed by _schema0.
        Assert.Equal("shop_schema0", fs.files.Single().name);
        Assert.Equal(0, Invalid(xml, Body(fs)));
        // An order with id 'x' and no children must fail against the inferred schema, which shows
        // the schema is not one that accepts anything.
        Assert.NotEqual(0, Invalid("<shop><order id='x'/></shop>", Body(fs)));
    }

    [Fact]
    public void XsdToSqlWritesATableForEachComplexType()
    {
        // Money is swapped for xs:decimal so the schema stands alone, and the note element is
        // replaced by the named complex type Person, to show that named types get tables too.
        var xsd = Shop.Replace("type='Money'", "type='xs:decimal'").Replace("<xs:element name='note' type='xs:string'/>",
            "<xs:complexType name='Person'><xs:sequence><xs:element name='born' type='xs:date'/><xs:element name='code'>" +
            "<xs:simpleType><xs:restriction base='xs:string'><xs:maxLength value='8'/></xs:restriction></xs:simpleType></xs:element>" +
            "</xs:sequence></xs:complexType>");
        var fs = new XsdToSql().Convert(TestSetup.File("shop.xsd", xsd));
        Assert.Equal("shop", fs.files[0].name);
        // Simple children and attributes of each complex type become columns: int maps to INT,
        // boolean to BIT, decimal to DECIMAL(18,4), date to DATE, and strings to NVARCHAR(255)
        // unless maxLength sets the width, as code's 8 does; the repeated line element gets its
        // own table, not a column of order.
        Assert.Equal("CREATE TABLE [order] (\n  [id] INT,\n  [paid] BIT\n);\n\n" +
            "CREATE TABLE [line] (\n  [sku] NVARCHAR(255),\n  [price] DECIMAL(18,4),\n  [kind] NVARCHAR(255)\n);\n\n" +
            "CREATE TABLE [Person] (\n  [born] DATE,\n  [code] NVARCHAR(8)\n);\n\n", Body(fs).Replace("\r\n", "\n"));
    }

    [Fact]
    public void XSplitterWritesPartsUnderTheLimitHoldingEveryElement()
    {
        var m = TestSetup.Init();
        // Forty namespaced wpt elements of roughly 50 characters each make a file of about two
        // kilobytes, so it has to be split into several parts.
        var f = TestSetup.File("big.xml", "<g:gpx xmlns:g='urn:g' version='1.1'>" +
            string.Concat(Enumerable.Range(1, 40).Select(i => $"<g:wpt n='{i}'><g:name>point number {i}</g:name></g:wpt>")) + "</g:gpx>");
        var dir = Path.GetDirectoryName(f);
        // byXFiles holds the size limit; the parts are later checked to be under 1024 bytes each.
        m.Opzz["byXFiles"] = "1";

        // A dry run writes nothing: the folder still holds only the input, yet Result already
        // names the first part.
        new XSplitter(m).AsyncSplit(true, f);
        Assert.Single(Directory.GetFiles(dir));
        Assert.Contains("big_1_", m.Result);

        new XSplitter(m).AsyncSplit(false, f);
        var parts = Directory.GetFiles(dir, "big_*.xml");
        Assert.True(parts.Length > 3);
        // Each part stays under 1024 bytes, even though the root element is repeated in every
        // part.
        Assert.All(parts, p => Assert.True(new FileInfo(p).Length < 1024));
        var docs = parts.Select(XDocument.Load).ToList();
        // Each part repeats the root with its namespace and attributes, so every part is a gpx
        // document on its own.
        Assert.All(docs, d => Assert.Equal("1.1", d.Root.Attribute("version").Value));
        Assert.All(docs, d => Assert.Equal(XName.Get("gpx", "urn:g"), d.Root.Name));
        // Sorting by number shows that all 40 elements appear exactly once across the parts, with
        // none lost or doubled where one part ends and the next begins.
        Assert.Equal(Enumerable.Range(1, 40).Select(i => i.ToString()),
            docs.SelectMany(d => d.Root.Elements(XName.Get("wpt", "urn:g"))).Select(e => e.Attribute("n").Value).OrderBy(int.Parse));

        // A limit written with a unit, "1 KB", is rejected with AssertionException, even in a dry
        // run.
        m.Opzz["byXFiles"] = "1 KB";
        Assert.Throws<AssertionException>(() => new XSplitter(m).AsyncSplit(true, f));
    }

    /// <summary>
    /// Two orders of the same shape, each with an id and an item carrying an attribute, so
    /// flattening yields two rows with the same columns.
    /// </summary>
    const string Orders = "<orders><order><id>1</id><item type='a'><name>x</name></item></order>" +
        "<order><id>2</id><item type='b'><name>y</name></item></order></orders>";

    [Fact]
    public void XmlIntoFlatDataMakesARowPerRepeatAndStartsAfreshEachRead()
    {
        var m = TestSetup.Init();
        var f = TestSetup.File("orders.xml", Orders);
        m.InputItems.Add(f);
        var x = new XmlIntoFlatData(m);
        // Column names join the parent element name and the child or attribute name with an
        // underscore, and each repeated order gives one row.
        Assert.Equal("order_id,item_type,item_name\r\n1,a,x\r\n2,b,y\r\n", x.ConvertFile(true, new DelimitedBuilder(",", false)));
        // X12 reads every interchange through one instance.
        Assert.Equal(2, x.GetXmlData(f).Count);
    }

    [Fact]
    public void JsonIntoFlatDataMakesOneRowPerObject()
    {
        var m = TestSetup.Init();
        var csv = new DelimitedBuilder(",", false);
        var one = TestSetup.File("one.json", "{\"a\":1,\"b\":0.1234567891,\"c\":\"x\",\"d\":null}");
        // A single object gives one row; 0.1234567891 keeps all its digits, and null gives an
        // empty field.
        Assert.Equal("a,b,c,d\r\n1,0.1234567891,x,\r\n", new JsonIntoFlatData(m).ConvertToString(csv, one));

        var many = TestSetup.File("many.json", "[{\"a\":1,\"b\":true},{\"a\":2}]");
        var dir = TestSetup.Dir();
        // With false the rows go to out.csv in the folder, and the return value is only a report
        // line.
        Assert.Equal("\r\nsaved out.csv", new JsonIntoFlatData(m).ConvertFileIntoFolder(false, dir, "out.csv", csv, many));
        // The second object lacks b, so its field is empty, and the JSON true is written as True.
        Assert.Equal("a,b\r\n1,True\r\n2,\r\n", File.ReadAllText(Path.Combine(dir, "out.csv")));

        var bad = TestSetup.File("bad.json", "{\"a\":");
        // Truncated JSON surfaces as an AssertionException whose message says the input is not
        // correct JSON.
        Assert.Contains("not correct JSON", Assert.Throws<AssertionException>(() => new JsonIntoFlatData(m).ConvertToString(csv, bad)).Message);
    }

    [Fact]
    public void XmlIntoHierarchicalHtmlNestsATablePerLevel()
    {
        var m = TestSetup.Init();
        // The name x is replaced by the escaped a&lt;b to check that text stays escaped in the
        // HTML.
        m.InputItems.Add(TestSetup.File("orders.xml", Orders.Replace(">x<", ">a&lt;b<")));
        var outFile = Path.Combine(TestSetup.Dir(), "o.html");
        var h = new XmlIntoHierarchicalHtml { m = m, OutFile = outFile };
        var html = h.ConvertFile(true);
        // Splitting on <table> yields one more piece than there are tables, so this asserts five
        // tables.
        Assert.Equal(6, html.Split("<table>").Length);
        // An element with attributes is labelled by its name, then a newline, then its name=value
        // pairs.
        Assert.Contains("<td>item" + System.Environment.NewLine + "type=a</td>", html);
        Assert.Contains("<td>a&lt;b</td>", html);
        // Called again with false, the converter writes the file and returns only the report, and
        // the saved file must match the dry-run HTML exactly.
        Assert.Equal("\r\nSaved into " + outFile, h.ConvertFile(false));
        Assert.Equal(html, File.ReadAllText(outFile));
    }

    [Fact]
    public void XmlIntoHierarchicalTextPutsEachLeafOnAnIndentedLine()
    {
        var m = TestSetup.Init();
        m.InputItems.Add(TestSetup.File("r.xml", "<r><a>1</a><b><c>2</c><d k='v'>3</d></b><e>4</e></r>"));
        var txt = new XmlIntoHierarchicalText { m = m }.ConvertFile(true).Result;
        // Depth sets the number of leading tabs, so a has one and c has two; parent b gets its own
        // line after a blank one, and d, which has an attribute, puts its name on one line and the
        // attribute with its value on the next.
        Assert.Equal(new[] { "\ta\t1", "", "b", "\t\tc\t2", "\t\td", "\tk=v\t3", "\te\t4" },
            txt.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));
    }

    [Fact]
    public void XmlVerticalTablePutsEachLevelInItsOwnColumn()
    {
        var f = TestSetup.File("v.xml", "<a><b>1</b><c x='2'><d>3</d></c></a>");
        // Empty rows are dropped before each row's key=value pairs are joined.
        var rows = new XmlVerticalTable().GetVerticalTable(f).Where(r => r.Count > 0)
            .Select(r => string.Join(",", r.Select(kv => kv.Key + "=" + kv.Value)));
        // Each nesting level has its own TagN column: an element's text goes one column right of
        // its name, an attribute stands where a name would, and c, which holds d and no text, gets
        // a row of its own after its attribute.
        Assert.Equal(new[] { "Tag0=a", "Tag1=b,Tag2=1", "Tag1=x,Tag2=2", "Tag1=c", "Tag2=d,Tag3=3" }, rows);
    }

    [Fact]
    public void XmlMergeJoinsRootChildrenAndKeepsTheRootAttributes()
    {
        var m = TestSetup.Init();
        m.InputItems.Add(TestSetup.File("a.gpx", "<gpx xmlns='urn:g' version='1.1'><wpt>A</wpt><wpt>B</wpt></gpx>"));
        // With a single input the merge is refused with AssertionException.
        Assert.Throws<AssertionException>(() => new XmlMerge(m).Merge("x").GetAwaiter().GetResult());
        m.InputItems.Add(TestSetup.File("b.gpx", "<gpx xmlns='urn:g' version='1.0'><wpt>B</wpt><wpt>C</wpt></gpx>"));
        var sav = Path.Combine(TestSetup.Dir(), "m.gpx");

        m.Opzz["RemoveDups"] = false;
        // Without duplicate removal, the children of both roots are joined in input order, so B
        // appears twice.
        new XmlMerge(m).Merge(sav).GetAwaiter().GetResult();
        var d = XDocument.Load(sav);
        // The merged root keeps the first file's version, 1.1, not the second file's 1.0.
        Assert.Equal("1.1", d.Root.Attribute("version").Value);
        Assert.Equal("ABBC", string.Concat(d.Root.Elements(XName.Get("wpt", "urn:g")).Select(e => e.Value)));

        m.Opzz["RemoveDups"] = true;
        new XmlMerge(m).Merge(sav).GetAwaiter().GetResult();
        // With RemoveDups the second B is dropped; Root.Value joins the text of every child,
        // giving ABC.
        Assert.Equal("ABC", XDocument.Load(sav).Root.Value);
    }
}
