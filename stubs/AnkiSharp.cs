// Stand-in for the AnkiSharp library (not served by any registry): writes an Anki deck package
// (.apkg), a zip holding "collection.anki2" (an SQLite collection with one Basic front/back note
// type, one deck, one note and one card per item) and a "media" file with an empty JSON map.
// Only the members that src/Z/Y/Writers/AnkiJalvoro.cs calls.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace AnkiSharp
{
    public class Anki
    {
        private readonly string name;
        private readonly List<string[]> items = new List<string[]>();

        public Anki(string deckName)
        {
            name = deckName;
        }

        public void AddItem(string front, string back)
        {
            items.Add(new[] { front, back });
        }

        /// <summary>Writes &lt;folder&gt;/&lt;deck name&gt;.apkg.</summary>
        public void CreateApkgFile(string folder)
        {
            string tmp = Path.Combine(Path.GetTempPath(), "anki" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tmp);
            try
            {
                WriteCollection(Path.Combine(tmp, "collection.anki2"));
                File.WriteAllText(Path.Combine(tmp, "media"), "{}");
                string apkg = Path.Combine(folder ?? "", name + ".apkg");
                if (File.Exists(apkg)) File.Delete(apkg);
                ZipFile.CreateFromDirectory(tmp, apkg);
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }

        private const string Schema = @"
CREATE TABLE col (id integer primary key, crt integer not null, mod integer not null, scm integer not null,
  ver integer not null, dty integer not null, usn integer not null, ls integer not null, conf text not null,
  models text not null, decks text not null, dconf text not null, tags text not null);
CREATE TABLE notes (id integer primary key, guid text not null, mid integer not null, mod integer not null,
  usn integer not null, tags text not null, flds text not null, sfld integer not null, csum integer not null,
  flags integer not null, data text not null);
CREATE TABLE cards (id integer primary key, nid integer not null, did integer not null, ord integer not null,
  mod integer not null, usn integer not null, type integer not null, queue integer not null, due integer not null,
  ivl integer not null, factor integer not null, reps integer not null, lapses integer not null, left integer not null,
  odue integer not null, odid integer not null, flags integer not null, data text not null);
CREATE TABLE revlog (id integer primary key, cid integer not null, usn integer not null, ease integer not null,
  ivl integer not null, lastIvl integer not null, factor integer not null, time integer not null, type integer not null);
CREATE TABLE graves (usn integer not null, oid integer not null, type integer not null);
CREATE INDEX ix_notes_usn on notes (usn);
CREATE INDEX ix_cards_usn on cards (usn);
CREATE INDEX ix_revlog_usn on revlog (usn);
CREATE INDEX ix_cards_nid on cards (nid);
CREATE INDEX ix_cards_sched on cards (did, queue, due);
CREATE INDEX ix_revlog_cid on revlog (cid);
CREATE INDEX ix_notes_csum on notes (csum);";

        private void WriteCollection(string file)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long mid = ms, did = ms + 1;
            using (var con = new SQLiteConnection("Data Source=" + file))
            {
                con.Open();
                using (var tr = con.BeginTransaction())
                {
                    Exec(con, Schema);
                    Exec(con, "INSERT INTO col VALUES (1, @crt, @mod, @mod, 11, 0, 0, 0, @conf, @models, @decks, @dconf, '{}')",
                        "@crt", now - now % 86400, "@mod", ms, "@conf", Conf(did, mid),
                        "@models", Models(mid, did, now), "@decks", Decks(did, now), "@dconf", DeckConf());
                    int i = 0;
                    foreach (var it in items)
                    {
                        long nid = ms + 10 + 2 * i, cid = nid + 1;
                        Exec(con, "INSERT INTO notes VALUES (@id, @guid, @mid, @mod, -1, '', @flds, @sfld, @csum, 0, '')",
                            "@id", nid, "@guid", Guid.NewGuid().ToString("N").Substring(0, 10), "@mid", mid, "@mod", now,
                            "@flds", it[0] + "\x1f" + it[1], "@sfld", it[0], "@csum", Checksum(it[0]));
                        Exec(con, "INSERT INTO cards VALUES (@id, @nid, @did, 0, @mod, -1, 0, 0, @due, 0, 0, 0, 0, 0, 0, 0, 0, '')",
                            "@id", cid, "@nid", nid, "@did", did, "@mod", now, "@due", i + 1);
                        i++;
                    }
                    tr.Commit();
                }
            }
            SQLiteConnection.ClearAllPools();
        }

        private static void Exec(SQLiteConnection con, string sql, params object[] args)
        {
            using (var cmd = new SQLiteCommand(sql, con))
            {
                for (int i = 0; i < args.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)args[i], args[i + 1]);
                cmd.ExecuteNonQuery();
            }
        }

        // First 8 hex digits of the SHA-1 of the sort field, as Anki uses for duplicate checks.
        private static long Checksum(string s)
        {
            byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(s));
            return ((long)h[0] << 24) | ((long)h[1] << 16) | ((long)h[2] << 8) | h[3];
        }

        private static string Q(string s)
        {
            return Newtonsoft.Json.JsonConvert.ToString(s);
        }

        private static string Conf(long did, long mid)
        {
            return "{\"nextPos\":1,\"estTimes\":true,\"activeDecks\":[1],\"sortType\":\"noteFld\",\"timeLim\":0," +
                "\"sortBackwards\":false,\"addToCur\":true,\"curDeck\":" + did + ",\"newBury\":true,\"newSpread\":0," +
                "\"dueCounts\":true,\"curModel\":\"" + mid + "\",\"collapseTime\":1200}";
        }

        private string Models(long mid, long did, long now)
        {
            const string css = ".card {\n font-family: arial;\n font-size: 20px;\n text-align: center;\n color: black;\n background-color: white;\n}\n";
            return "{\"" + mid + "\":{\"id\":" + mid + ",\"name\":" + Q("Basic (" + name + ")") + ",\"type\":0,\"mod\":" + now +
                ",\"usn\":-1,\"sortf\":0,\"did\":" + did + ",\"tmpls\":[{\"name\":\"Card 1\",\"ord\":0,\"qfmt\":\"{{Front}}\"," +
                "\"afmt\":\"{{FrontSide}}\\n\\n<hr id=answer>\\n\\n{{Back}}\",\"did\":null,\"bqfmt\":\"\",\"bafmt\":\"\"}]," +
                "\"flds\":[" + Field("Front", 0) + "," + Field("Back", 1) + "],\"css\":" + Q(css) +
                ",\"latexPre\":" + Q("\\documentclass[12pt]{article}\n\\special{papersize=3in,5in}\n\\usepackage[utf8]{inputenc}\n\\usepackage{amssymb,amsmath}\n\\pagestyle{empty}\n\\setlength{\\parindent}{0in}\n\\begin{document}\n") +
                ",\"latexPost\":\"\\\\end{document}\",\"tags\":[],\"vers\":[],\"req\":[[0,\"all\",[0]]]}}";
        }

        private static string Field(string n, int ord)
        {
            return "{\"name\":\"" + n + "\",\"ord\":" + ord + ",\"sticky\":false,\"rtl\":false,\"font\":\"Arial\",\"size\":20,\"media\":[]}";
        }

        private string Decks(long did, long now)
        {
            return "{\"1\":" + Deck(1, "Default", now) + ",\"" + did + "\":" + Deck(did, name, now) + "}";
        }

        private static string Deck(long id, string n, long now)
        {
            return "{\"id\":" + id + ",\"name\":" + Q(n) + ",\"desc\":\"\",\"mod\":" + now + ",\"usn\":-1,\"dyn\":0,\"conf\":1," +
                "\"collapsed\":false,\"extendNew\":10,\"extendRev\":50,\"newToday\":[0,0],\"revToday\":[0,0]," +
                "\"lrnToday\":[0,0],\"timeToday\":[0,0]}";
        }

        private static string DeckConf()
        {
            return "{\"1\":{\"id\":1,\"name\":\"Default\",\"mod\":0,\"usn\":0,\"maxTaken\":60,\"autoplay\":true,\"timer\":0," +
                "\"replayq\":true,\"dyn\":false,\"new\":{\"delays\":[1,10],\"ints\":[1,4,7],\"initialFactor\":2500,\"order\":1," +
                "\"perDay\":20,\"bury\":true,\"separate\":true},\"rev\":{\"perDay\":100,\"ease4\":1.3,\"fuzz\":0.05,\"ivlFct\":1," +
                "\"maxIvl\":36500,\"minSpace\":1,\"bury\":true},\"lapse\":{\"delays\":[10],\"mult\":0,\"minInt\":1,\"leechFails\":8," +
                "\"leechAction\":0}}}";
        }
    }
}
