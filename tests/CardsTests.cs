/*
 * Round-trips contact, calendar, deck, lead, bookmark, feed, track and map formats through the
 * program's writers and readers. Writers take a Dset and WriterOptions, and which source column
 * fills which output field comes from SelectedColumn4 options, set directly by Select or in bulk
 * by setters such as TrackColumnSetter and Markdown2Ankiops. Output is checked by reading it back
 * through ParserFactory, XDocument, JSON or SQLite. Several tests pin down trial behaviour: capped
 * file counts, appended notices and placeholder values in place of some fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Z.Y.Writers;

/// <summary>Contacts, calendars, tracks, maps, decks, feeds: readers, writers and option setters.</summary>
public class CardsTests
{
    /// <summary>
    /// Builds a row from alternating key and value arguments; a repeated key keeps its last value,
    /// and an odd argument count makes kv[i + 1] throw.
    /// </summary>
    static Dictionary<string, string> Row(params string[] kv)
    {
        var r = new Dictionary<string, string>();
        for (int i = 0; i < kv.Length; i += 2) r[kv[i]] = kv[i + 1];
        return r;
    }

    static Dset Ds(params Dictionary<string, string>[] rows)
    {
        // All rows go into one table named t.
        return new Dset(new Tbl("t", rows.ToList(), true));
    }

    static List<Dictionary<string, string>> Read(Manager m, string f)
    {
        // Single fails the test when the file yields other than exactly one table.
        return new ParserFactory(m).CreateParser(f).GetData(f).tables.Single().data;
    }

    static string Out(string name)
    {
        return Path.Combine(TestSetup.Dir(), name);
    }

    static Manager Select(params string[] kv)
    {
        var m = TestSetup.Init();
        // Each pair maps an output field to the source column holding it, so Select("FirstName",
        // "F") sets SelectedColumn4FirstName to F.
        for (int i = 0; i < kv.Length; i += 2) m.Opzz["SelectedColumn4" + kv[i]] = kv[i + 1];
        return m;
    }

    // ---- vCards ----

    [Fact]
    public void VcardsWrittenIntoOneFileReadBackOneRowPerCard()
    {
        // The fields map to columns F, L, E and C; the second row has only F and L.
        var m = Select("FirstName", "F", "LastName", "L", "Email", "E", "City", "C");
        m.Opzz["OneOrManyFilesOptionOneFile"] = true;
        var f = Out("c.vcf");
        new VcfBuilder(m).Save(Ds(Row("F", "Ann", "L", "Lee", "E", "ann@x.org", "C", "Paris, FR"), Row("F", "Bob", "L", "Roe")),
            new WriterOptions { filename = f });

        var rows = Read(m, f);
        Assert.Equal(2, rows.Count);
        // FN joins first and last name with a space, and N lists last then first followed by three
        // empty components.
        Assert.Equal("Ann Lee", rows[0]["FN"]);
        Assert.Equal("Lee;Ann;;;", rows[0]["N"]);
        Assert.Equal("ann@x.org", rows[0]["EMAIL;TYPE=INTERNET"]);
        // City is the fourth of the seven semicolon-separated address components, and its comma is
        // written unescaped.
        Assert.Equal(";;;Paris, FR;;;", rows[0]["ADR;TYPE=WORK"]);
        // Trial: the home page is the product's and Organization/JobTitle say "*Unlock*".
        Assert.Equal(C.jalvoro, rows[1]["URL"]);
        Assert.Equal("*Unlock*", rows[1]["ORG"]);
        // A missing email cell leaves out the EMAIL property instead of writing an empty one.
        Assert.False(rows[1].ContainsKey("EMAIL;TYPE=INTERNET"));
    }

    [Fact]
    public void VcfReaderUnfoldsLinesAndJoinsRepeatedProperties()
    {
        var m = TestSetup.Init();
        // The folded FN line starts with two spaces and unfolding removes one, leaving the space
        // between the words; the stray line after END lies outside any card and adds nothing.
        var f = TestSetup.File("a.vcf", "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann\r\n  Lee\r\nTEL:1\r\nTEL:2\r\n" +
            "NOTE:a\\nb\r\nURL:http://a.org\r\nEND:VCARD\r\nstray:line\r\n");
        var r = Read(m, f).Single();
        // Keys follow first appearance, BEGIN and END are not properties, and the two TEL lines
        // share one key.
        Assert.Equal(new[] { "VERSION", "FN", "TEL", "NOTE", "URL" }, r.Keys);
        Assert.Equal("Ann Lee", r["FN"]);
        Assert.Equal("1, 2", r["TEL"]);
        // The backslash-n escape in NOTE becomes a newline character.
        Assert.Equal("a\nb", r["NOTE"]);
        Assert.Equal("http://a.org", r["URL"]);

        var empty = TestSetup.File("e.vcf", "FN:nobody\r\n");
        // A file with no BEGIN:VCARD block yields no card, and the reader fails instead of
        // returning an empty table.
        Assert.Throws<AssertionException>(() => Read(m, empty));
    }

    [Fact]
    public void VcardsOneFilePerRowStopAfterElevenInTrial()
    {
        var m = Select("FirstName", "F");
        m.Opzz["OneOrManyFilesOptionOneFile"] = false;
        var d = TestSetup.Dir();
        // Only five distinct names occur among the twelve rows, yet eleven files are asserted, so
        // rows sharing a name do not all go to the same file.
        var rows = Enumerable.Range(1, 12).Select(i => Row("F", "P" + i % 5)).ToArray();
        var res = new VcfBuilder(m).Save(Ds(rows), new WriterOptions { foldername = d });

        var files = Directory.GetFiles(d);
        Assert.Equal(11, files.Length);
        // Every file name is the demo prefix followed by the mapped first-name value.
        Assert.All(files, x => Assert.StartsWith("DemoFileUnlockAppForCompleteData-P", Path.GetFileName(x)));
        // The returned report ends with Manager.Tiko25app.
        Assert.EndsWith(Manager.Tiko25app, res);
    }

    [Fact]
    public void MultiCardVcfSplitsIntoOneFilePerNamedCard()
    {
        var m = TestSetup.Init();
        // Three cards: one with a plain FN, one with only N and one whose FN contains a slash.
        var f = TestSetup.File("all.vcf", "BEGIN:VCARD\nFN:Ann Lee\nEND:VCARD\nBEGIN:VCARD\nN:x\nEND:VCARD\nBEGIN:VCARD\nFN:Bob/Roe\nEND:VCARD\n");
        var d = TestSetup.Dir();
        // Result is cleared first so the StartsWith check sees only what ProcessFile appends.
        m.Result = "";
        new VcfSpliter(m).ProcessFile(f, d);

        var files = Directory.GetFiles(d).Select(Path.GetFileName).OrderBy(x => x).ToArray();
        // The card without FN produces no file and the slash is dropped from the third name; each
        // name is followed by an underscore, an eight-digit group and a six-digit group.
        Assert.Equal(2, files.Length);
        Assert.Matches(@"^Ann Lee_\d{8}-\d{6}\.vcf$", files[0]);
        Assert.StartsWith("BobRoe_", files[1]);
        // Trial: each card carries the vendor URL line and the result starts with the demo notice.
        var body = File.ReadAllText(Path.Combine(d, files[0]));
        Assert.Contains("URL;WORK:http://www.vendor.example/p/buy.html#\r\nEND: VCARD", body);
        Assert.StartsWith("\r\n" + C.dmo, m.Result);
    }

    // ---- calendars ----

    [Fact]
    public void IcsWrittenByCalBuilderReadsBackAsEventRows()
    {
        // Output fields map to columns N, S, E, L and D.
        var m = Select("EventName", "N", "StartDateTime", "S", "EndDateTime", "E", "LocationName", "L", "Description", "D");
        var f = Out("c.ics");
        // The third row has no start or end column and a description holding a comma, a newline
        // and a semicolon.
        new CalBuilder(m).Save(Ds(Row("N", "Meet", "S", "2024-05-01 10:00", "E", "2024-05-01 11:30", "L", "Room 1", "D", ""),
            Row("N", "Lunch", "S", "2024-05-02 12:00", "E", "2024-05-02 13:00", "L", "", "D", "Pasta"), Row("N", "Tea", "D", "Milk,\nsugar; lemon")),
            new WriterOptions { filename = f, AllAsOneFile = true });
        // VERSION:2.0 is the iCalendar version line the writer emits.
        Assert.Contains("VERSION:2.0", File.ReadAllText(f));

        var rows = Read(m, f);
        // Rows carry exactly the C.calFields keys, in that order.
        Assert.Equal(C.calFields, rows[0].Keys);
        // Dates come back as DateTime.ToString in the current culture, and the empty description
        // of the first row reads back as the event name, the last value here.
        Assert.Equal(new[] { "Meet", new DateTime(2024, 5, 1, 10, 0, 0).ToString(), new DateTime(2024, 5, 1, 11, 30, 0).ToString(), "Room 1", "Meet" },
            rows[0].Values);
        // An empty location stays empty and the description is kept as written.
        Assert.Equal(new[] { "Lunch", "", "Pasta" }, new[] { rows[1]["Summary"], rows[1]["Location"], rows[1]["Description"] });
        // Comma, newline and semicolon are escaped on writing and restored on reading.
        Assert.Equal("Milk,\nsugar; lemon", rows[2]["Description"]);
    }

    [Fact]
    public void IcsWriterReadsDatesOfOtherCulturesAndFallsBackToNow()
    {
        var m = Select("EventName", "N", "StartDateTime", "S", "EndDateTime", "E");
        var f = Out("d.ics");
        // The start uses a day-first dotted form with a time, which the writer still parses, while
        // the end text parses as no date at all.
        new CalBuilder(m).Save(Ds(Row("N", "Party", "S", "31.12.2021 20:00", "E", "soon")), new WriterOptions { filename = f, AllAsOneFile = true });
        var row = Read(m, f).Single();
        Assert.Equal(new DateTime(2021, 12, 31, 20, 0, 0).ToString(), row["Start"]);
        // Only the year is compared because the fallback end is the clock at save time, which a
        // later DateTime.Now would not match exactly.
        Assert.Equal(DateTime.Now.Year.ToString(), DateTime.Parse(row["End"]).Year.ToString());
    }

    [Fact]
    public void IcsReaderKeepsEventPropertiesOnlyAndFailsOnEmptyCalendar()
    {
        var m = TestSetup.Init();
        // The summary folds onto a second line and escapes a comma, DTSTART is date-only, DTEND
        // carries a time-zone parameter, and the VALARM block has its own DESCRIPTION.
        var f = TestSetup.File("a.ics", "BEGIN:VCALENDAR\nVERSION:2.0\nBEGIN:VEVENT\nSUMMARY:Long\n  day\\, all\nDTSTART;VALUE=DATE:20240301\n" +
            "DTEND;TZID=Europe/Paris:20240302T080000\nBEGIN:VALARM\nDESCRIPTION:alarm\nEND:VALARM\nEND:VEVENT\nEND:VCALENDAR\n");
        var r = Read(m, f).Single();
        Assert.Equal("Long day, all", r["Summary"]);
        // A date-only value reads as midnight, and the TZID time is read as the written wall-clock
        // time.
        Assert.Equal(new DateTime(2024, 3, 1).ToString(), r["Start"]);
        Assert.Equal(new DateTime(2024, 3, 2, 8, 0, 0).ToString(), r["End"]);
        // The alarm's DESCRIPTION is not taken as the event's, and absent properties read as empty
        // strings.
        Assert.Equal("", r["Description"]);
        Assert.Equal("", r["Location"]);

        var empty = TestSetup.File("e.ics", "BEGIN:VCALENDAR\r\nEND:VCALENDAR\r\n");
        // A calendar with no VEVENT fails with exactly this message.
        Assert.Equal("Calendar is empty.", Assert.Throws<AssertionException>(() => Read(m, empty)).Message);
    }

    static CalTags Month()
    {
        // In dateCell, {0} takes the day number and {1} that day's events; eventFormat takes name,
        // start and end, and the title replaces %Title% in beginData.
        return new CalTags
        {
            title = "May 2024", startDate = new DateTime(2024, 5, 1), endDate = new DateTime(2024, 5, 31),
            beginData = "<%Title%>", beginRow = "[", endRow = "]", dateCell = "({0}{1})", emptyCell = "()", endData = "</>",
            eventFormat = "{0}@{1}-{2}",
        };
    }

    [Fact]
    public void MonthTemplateAndMonthGridPutEventsOnTheirDays()
    {
        var m = Select("EventName", "N", "StartDateTime", "S", "EndDateTime", "E");
        var rows = new List<Dictionary<string, string>> { Row("N", "A", "S", "2024-05-02 09:00", "E", "2024-05-02 10:00"),
            Row("N", "B", "S", "2024-05-02 11:00", "E", "2024-05-02 12:00") };

        // {$n} addresses grid cells from 0 with weeks starting on Sunday: day 1 is cell 3, so
        // cells 2, 3 and 4 render as (), (1) and day 2 with both events in row order, while cell
        // 41, the last of six weeks, lies past day 31 and is empty.
        var filled = new CalendarReplacer(m, Month(), "{$MonthName}:{$2}{$3}{$4}{$41}").Transform(rows);
        Assert.Equal("May 2024:()(1)(2A@09:00-10:00B@11:00-12:00)()", filled);

        // Three leading blanks plus 31 days make 34 cells, five rows of seven; the opening data
        // shares a line with the first [, and each week then ends with ] before the next [ starts
        // a line.
        var grid = new CalendarsBuilder(m, Month()).Transform(rows).Replace("\r", "").Split('\n');
        Assert.Equal("<May 2024>[", grid[0]);
        // The first week shows three empty cells before day 1, and days without events show just
        // their number.
        Assert.Equal("()()()(1)(2A@09:00-10:00B@11:00-12:00)(3)(4)]", grid[1]);
        // May 2024 needs five weeks: no sixth row.
        Assert.Equal(new[] { "[", "(26)(27)(28)(29)(30)(31)()]", "</>" }, grid.Skip(8).Take(3));
    }

    // ---- decks ----

    const string Md = "intro\n### Question\nWhat is $x$?\n### Answer\nIt is\n**one**\n---\n### Question\nOnly a question\n---\n### Q\nno end";

    [Fact]
    public void MarkdownCardsGiveQuestionAndAnswerRows()
    {
        var m = TestSetup.Init();
        // Text before the first heading is dropped; a card starts at ### Question and its answer
        // at ### Answer, while the last block under ### Q starts no card, so two rows come back.
        var rows = Read(m, TestSetup.File("n.md", Md));
        Assert.Equal(2, rows.Count);
        // Inline $x$ becomes \(x\) and every line of a part ends with <br>, so the two answer
        // lines give It is<br>**one**<br> with the bold markup untouched.
        Assert.Equal("What is \\(x\\)?<br>", rows[0]["Question"]);
        Assert.Equal("It is<br>**one**<br>", rows[0]["Answer"]);
        // A card whose --- comes before any answer has no Answer key.
        Assert.False(rows[1].ContainsKey("Answer"));
    }

    [Fact]
    public void MarkdownDeckMappingWritesApkgNotes()
    {
        var m = TestSetup.Init();
        var md = TestSetup.File("n.md", Md);
        var ds = new ParserFactory(m).CreateParser(md).GetData(md);
        // SetOps fills the column selection the deck writer reads, including
        // SelectedColumn4Answer1, which the end of the test removes.
        new Markdown2Ankiops().SetOps(m.Opzz);
        var f = Out("deck.apkg");
        // The writer's report is Saved into : followed by the path.
        Assert.Equal("Saved into :" + f, new AnkiJalvoro(m).Save(ds, new WriterOptions { filename = f }));

        // GetData joins the unzipped folder with "\collection.anki2" (a Windows path), so the notes
        // are read here from the unzipped collection.
        var dir = TestSetup.Dir();
        ZipFile.ExtractToDirectory(f, dir);
        // The package holds a media file containing an empty JSON object next to the SQLite
        // collection.
        Assert.Equal("{}", File.ReadAllText(Path.Combine(dir, "media")));
        // Only one note exists, so the question-only card is not written.
        var note = new Sqlite(m).GetSQL("select flds from notes", Path.Combine(dir, "collection.anki2"), "n").data.Single();
        // Question and answer fields; the answer is labelled with its column, and trial appends
        // the unlock notice.
        Assert.Equal("What is \\(x\\)?<br>\u001fAnswer:It is<br>**one**<br>\r\n" + C.unlckForDataUrl, note["flds"]);

        m.Opzz.Remove("SelectedColumn4Answer1");
        // Without the answer mapping, Save rejects the dataset with an AssertionException.
        Assert.Throws<AssertionException>(() => new AnkiJalvoro(m).Save(ds, new WriterOptions { filename = f }));
    }

    // ---- leads, bookmarks, feeds ----

    [Fact]
    public void AdfLeadsOneXmlPerRowWithTrialDealer()
    {
        var m = Select("adf_first", "F", "adf_last", "L", "adf_make", "Mk", "adf_model", "Mo", "adf_year", "Y", "adf_dealer", "D", "adf_phone", "P");
        var d = TestSetup.Dir();
        // The last name carries braces, the model angle brackets and the dealer an apostrophe,
        // each checked below as written.
        var report = new AutoLeadAdf(m).Save(Ds(Row("F", "Ann", "L", "Lee{2}", "Mk", "VW", "Mo", "Golf <GTI>", "Y", "2020", "D", "Bob's", "P", "555")),
            new WriterOptions { foldername = d });

        // The file name is first and last name joined by an underscore, braces kept, and the
        // report lists it.
        Assert.Contains("Ann_Lee{2}.xml created.", report);
        var x = XDocument.Load(d + "\\" + "Ann_Lee{2}.xml").Root.Element("prospect");
        // Vehicle children come as year, make, model, and the angle brackets survive as element
        // text.
        Assert.Equal(new[] { "2020", "VW", "Golf <GTI>" }, x.Element("vehicle").Elements().Select(e => e.Value));
        Assert.Equal(new[] { "Ann", "Lee{2}", "555" }, x.Element("customer").Element("contact").Elements().Select(e => e.Value));
        // The vendor name holds C.unlckForData rather than the mapped dealer column.
        Assert.Equal(C.unlckForData, x.Element("vendor").Element("vendorname").Value);
    }

    [Fact]
    public void BookmarksListEachUrlWithItsLabel()
    {
        var m = TestSetup.Init();
        var f = Out("b.html");
        // No Select mapping is set, so the writer reads the url, title, text and xmlUrl columns by
        // those names.
        new HtmlBookMark(m).Save(Ds(Row("url", "http://a.org/x", "title", "A", "text", "Site"), Row("xmlUrl", "http://b.org/feed")),
            new WriterOptions { filename = f });
        var body = File.ReadAllText(f);
        // The label joins text and title with a pipe.
        Assert.Contains("<DT><A HREF=\"http://a.org/x\" >Site | A</A>", body);
        // With only xmlUrl the address is used as the link and its host name becomes the label.
        Assert.Contains("<DT><A HREF=\"http://b.org/feed\" >b.org</A>", body);
    }

    [Fact]
    public void RssHasChannelAndItemsPlusTrialItem()
    {
        var m = Select("title", "T", "description", "D", "link", "L", "pubDate", "P");
        // The channel title and link come from Rss4 options rather than from rows.
        m.Opzz["Rss4title"] = "News & more";
        m.Opzz["Rss4link"] = "http://n.org";
        var f = Out("n.rss");
        var ds = Ds(Row("T", "First <b>", "D", "d1", "L", "http://n.org/1", "P", "Mon, 06 May 2024 10:00:00 +0000"), Row("T", " ", "D", ""));
        // A second table adds a third data row after the two of the first table.
        ds.Add(new Tbl("u", new List<Dictionary<string, string>> { Row("T", "Second") }, true));
        new RssWriter(m).Save(ds, new WriterOptions { filename = f });

        var ch = XDocument.Load(f).Root.Element("channel");
        Assert.Equal("News & more", ch.Element("title").Value);
        var items = ch.Elements("item").ToList();
        // Of the three data rows the one with a blank title and an empty description makes no
        // item, and one trial item is appended, so three items result.
        Assert.Equal(3, items.Count);
        // The six child values are title, description, the link twice, pubDate and an empty last
        // element; the angle bracket in the title round-trips as text.
        Assert.Equal(new[] { "First <b>", "d1", "http://n.org/1", "http://n.org/1", "Mon, 06 May 2024 10:00:00 +0000", "" },
            items[0].Elements().Select(e => e.Value));
        Assert.Equal("Second", items[1].Element("title").Value);
        // The XML reader turns line breaks into \n, hence the Replace before comparing with
        // Manager.Tiko25app.
        Assert.Equal(Manager.Tiko25app, items[2].Element("title").Value.Replace("\n", "\r\n"));
    }

    // ---- tracks and maps ----

    const string WptFile = "OziExplorer Waypoint File Version 1.1\r\nWGS 84\r\nReserved 2\r\ngarmin\r\n" +
        "1,P1,48.1,11.5,45000.5,0,1,3,0,65535,d,0,0,0,520\r\n";

    [Fact]
    public void WptTrackWithDopSetMappingBecomesGpxWithTimesAndPositions()
    {
        var m = TestSetup.Init();
        // After the name the waypoint line holds latitude, longitude and a fractional day count,
        // and its last field is the altitude 520; the .5 of 45000.5 becomes the noon time asserted
        // below.
        var rows = Read(m, TestSetup.File("p.wpt", WptFile));
        // SetOps writes into m.Opzz the column selection that maps waypoint columns onto GPX point
        // fields.
        new TrackColumnSetter(Typ.WptToGpx).SetOps(m.Opzz);
        var f = Out("p.gpx");
        new GpxBuilder(m).Save(new Dset(new Tbl("p", rows, true)), new WriterOptions { filename = f });

        var pt = Read(m, f).Single();
        // Time is written in round-trip form with seven fractional digits.
        Assert.Equal(new[] { "48.1", "11.5", "520", "2023-03-15T12:00:00.0000000" },
            new[] { pt["trkpt_lat"], pt["trkpt_lon"], pt["trkpt_ele"], pt["trkpt_time"] });
    }

    [Fact]
    public void GpxPointsWrittenAsKmlAndTcxTracksReadBackThroughXmlReader()
    {
        var m = TestSetup.Init();
        // The second point has zero latitude and no elevation or time.
        var ds = Ds(Row("lat", "48.1", "lon", "11.5", "ele", "520", "time", "2021-05-01T10:00:00Z"), Row("lat", "0", "lon", "11.6"));

        new TrackColumnSetter(Typ.GpxToKml).SetOps(m.Opzz);
        var kml = Out("t.kml");
        new KmlTrackBuilder(m).Save(ds, new WriterOptions { filename = kml });
        var k = Read(m, kml).Single();
        // KML coordinates put longitude first and separate the three values with spaces; the KML
        // file reads back as one row.
        Assert.Equal(new[] { "2021-05-01T10:00:00Z", "11.5 48.1 520" }, new[] { k["Track_when"], k["Track_coord"] });

        new TrackColumnSetter(Typ.GpxToTcx).SetOps(m.Opzz);
        var tcx = Out("t.tcx");
        new TcxBuilder(m).Save(ds, new WriterOptions { filename = tcx });
        var t = Read(m, tcx);
        Assert.Equal(new[] { "48.1", "11.5", "520", "2021-05-01T10:00:00Z" }, new[] { t[0]["Position_LatitudeDegrees"],
            t[0]["Position_LongitudeDegrees"], t[0]["Trackpoint_AltitudeMeters"], t[0]["Trackpoint_Time"] });
        // A latitude of zero is written, not treated as missing.
        Assert.Equal("0", t[1]["Position_LatitudeDegrees"]);
    }

    [Fact]
    public void TcxWritesOneActivityPerTableAndNoFileForAnEmptyTable()
    {
        var m = TestSetup.Init();
        new TrackColumnSetter(Typ.GpxToTcx).SetOps(m.Opzz);
        var ds = Ds(Row("lat", "1", "lon", "2"));
        ds.Add(new Tbl("u", new List<Dictionary<string, string>> { Row("lat", "3", "lon", "4") }, true));
        var f = Out("all.tcx");
        // With AllAsOneFile each table becomes its own Activity in one document.
        new TcxBuilder(m).Save(ds, new WriterOptions { filename = f, AllAsOneFile = true });
        Assert.Equal(2, XDocument.Load(f).Descendants().Count(e => e.Name.LocalName == "Activity"));

        ds.tables[1].data.Clear();
        var dir = TestSetup.Dir();
        // Writing into a folder gives each table its own file, and the emptied table gets none.
        new TcxBuilder(m).Save(ds, new WriterOptions { foldername = dir });
        Assert.Single(Directory.GetFiles(dir));
    }

    [Fact]
    public void WptWriterOutputReadsBackAQuarterInTrial()
    {
        var m = TestSetup.Init();
        // Eight points, each with coordinates, altitude and the same timestamp.
        var rows = Enumerable.Range(0, 8).Select(i => Row("lat", "4" + i, "lon", "1" + i, "ele", "5" + i, "time", "2023-03-15T12:00:00")).ToArray();
        var f = Out("o.wpt");
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // The round trip runs under a culture whose number and date formats differ from the
        // invariant ones, and finally restores the old culture even if Save or Read throws.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        List<Dictionary<string, string>> back;
        try
        {
            new Valdafen.Wpt(m).Save(Ds(rows), new WriterOptions { filename = f, AllAsOneFile = true });
            back = Read(m, f);
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        // Of eight rows only three come back in trial, and padded fields are trimmed before
        // comparing.
        Assert.Equal(3, back.Count);
        // back[1] is the second source row, i = 1, so each value ends in 1.
        Assert.Equal(new[] { "41", "11", "51", "2023-03-15T12:00:00.0000000" },
            new[] { back[1]["Latitude"].Trim(), back[1]["Longitude"].Trim(), back[1]["Altitude"].Trim(), back[1]["Date"] });
    }

    [Fact]
    public void KmlConvertsToGeoJsonFeatures()
    {
        var m = TestSetup.Init();
        var f = TestSetup.File("m.kml", "<kml xmlns='http://www.opengis.net/kml/2.2'><Document>" +
            "<Placemark><name>P</name><ExtendedData><Data name='k'><value>v</value></Data></ExtendedData>" +
            "<Point><coordinates>-122.5,37.25,0</coordinates></Point></Placemark>" +
            "<Placemark><Polygon><outerBoundaryIs><LinearRing><coordinates>0,0 4,0 4,4 0,0</coordinates></LinearRing></outerBoundaryIs>" +
            "<innerBoundaryIs><LinearRing><coordinates>1,1 2,1 2,2 1,1</coordinates></LinearRing></innerBoundaryIs></Polygon></Placemark>" +
            "</Document></kml>");
        // Convert names each output after the input file without its extension.
        var res = new GeoJsonConvert(m).Convert(f);
        Assert.Equal("m", res.files[0].name);

        var j = JObject.Parse(res.files[0].body);
        Assert.Equal("FeatureCollection", (string)j["type"]);
        var p = j["features"][0];
        // The Placemark name and each ExtendedData Data element become properties.
        Assert.Equal("P", (string)p["properties"]["name"]);
        Assert.Equal("v", (string)p["properties"]["k"]);
        // Coordinates keep KML order: longitude, latitude, altitude.
        Assert.Equal(new[] { -122.5, 37.25, 0 }, p["geometry"]["coordinates"].Values<double>());
        var poly = j["features"][1]["geometry"];
        Assert.Equal("Polygon", (string)poly["type"]);
        // The polygon has an outer then an inner ring, each closed by repeating its first point,
        // so four positions each.
        Assert.Equal(new[] { 4, 4 }, poly["coordinates"].Select(r => r.Count()));

        // Input with no KML content converts to an empty string.
        Assert.Equal("", new GeoJsonConvert(m).OwnConvert("<gpx/>"));
    }
}
