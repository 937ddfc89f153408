/*
 * Writes and reads Anki decks. Save builds one .apkg with AnkiSharp from every table, making a
 * card from each row that has a Question and at least one non-blank answer among Answer1 to
 * Answer6. GetData unzips a package, reads its notes from the SQLite collection into one table of
 * Question and Answer columns, and strips the repeated question from the start of each answer.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Z.Y.Writers
{
    public class AnkiJalvoro : BasePropBuilder, IWriter, IParser
    {
        Manager man;
        TemplateEngine te;
        Gen g = new Gen();

        public AnkiJalvoro(Manager man) : base(man)
        {
            this.man = man;
            te = new TemplateEngine(man);
        }

        public bool SupportManyTablesInOneFile
        {
            get { return true; }
        }

        public bool OkToSaveAllInOneFile(Dset data)
        {
            return true;
        }

        public string resExt()
        {
            return ".apkg";
        }

        public string Save(Dset ds, WriterOptions wp)
        {
            int r = man.Profile.r;
            var deckName = Path.GetFileNameWithoutExtension(wp.filename);
            Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
            var noCards = true;
            var anki = new AnkiSharp.Anki(deckName);
            foreach (var t in ds.tables)
            {
                foreach (var row in t.data)
                {
                    var q = Prop("Question", row, "");
                    var a = "";
                    // Answers 1 to 6 are joined as "label:value" lines, with the label from
                    // SelectedCol; a row with only Answer1 "chat" and Answer3 "Katze" gets two
                    // lines.
                    for (int i = 1; i < 7; i++)
                    {
                        var c = Prop("Answer" + i, row, "");
                        if (!string.IsNullOrWhiteSpace(c))
                        {
                            a += SelectedCol("Answer" + i) + ":" + c + "\r\n";
                        }
                    }
                    // Rows with a blank question or no answers are skipped; if every row is
                    // skipped, the assertion after the loop fails.
                    if (!string.IsNullOrWhiteSpace(q) && !string.IsNullOrWhiteSpace(a))
                    {
                        if (r != 5) { a += C.unlckForDataUrl; };
                        anki.AddItem( q,  a );
                        noCards = false;
                    }
                }
            }
            Assertions.IsFalse(noCards, "No data converted from input files.");
            anki.CreateApkgFile(Path.GetDirectoryName(wp.filename));

            return "Saved into :" + wp.filename;       
        }

        public bool OkToSaveAllInOneFile(DStrim data)
        {
            return true;
        }


        public Dset GetData(string f)
        {
            string n = g.MakeValName(0, Path.GetFileNameWithoutExtension(f), "t");
            string folder = UnZip(f);
            string collectionFile = folder + @"\collection.anki2";
            // A collection.anki21 file takes precedence over collection.anki2 when both exist.
            if (File.Exists(folder + @"\collection.anki21"))
            {
                collectionFile = folder + @"\collection.anki21";
            }
            Sqlite db = new Sqlite(man);
            Dset ds = new Dset(n);
            ds.tables.Add(db.GetSQL("Select CAST(sfld AS VARCHAR(255))  as [Question],flds as [Answer]  from [notes];", collectionFile, n));
            foreach (var r in ds.tables[0].data)
            {
                // Anki separates note fields in flds with the 0x1F character. For flds "Cat",
                // separator, "chat" and Question "Cat", the leading "Cat" plus separator is
                // removed, leaving "chat".
                var str = r["Question"] + (char)(0x1F);
                if (r["Answer"].StartsWith(str, StringComparison.Ordinal))
                {
                    r["Answer"] = r["Answer"].Remove(0, str.Length);
                }
            }
            return ds ;
        }
    }
}
