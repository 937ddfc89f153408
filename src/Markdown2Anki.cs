/*
 * Turns a markdown file into a one-table Dset of question and answer cards. GetData reads every
 * line, SplitCards cuts them into cards at --- lines and into parts at ### lines, and
 * ConvertToAnkiJax rewrites $ math delimiters in place and ends each line with <br>. The parts are
 * then joined into a Question and an Answer column. The conversion has to run after splitting and
 * before joining, because joining relies on the appended <br> to keep lines apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

public class Markdown2Anki : IParser
{
    Manager m;
    Gen gen;
    public Markdown2Anki(Manager m)
    {
        this.m = m;
        gen = new Gen();
    }
    public Dset GetData(string f)
    {
        var n = System.IO.Path.GetFileNameWithoutExtension(f);

        var t = new Tbl(n);
        var ret = new Dset(n);
        ret.tables.Add(t);
        string FlagString = "###";
        var lines = System.IO.File.ReadAllLines(f);

        var flags = new List<string> { FlagString };

        var splitted = SplitCards(lines, flags.ToArray());
        ConvertToAnkiJax(splitted);
        foreach (var card in splitted)
        {
            var rec = t.newRecord();
            bool first = true;
            foreach (var part in card.Parts)
            {
                // The lines already end in <br> from ConvertToAnkiJax, so joining them with
                // nothing keeps them apart: lines x and y give x<br>y<br>.
                var str = string.Join("", part.lines);
                if (first)
                {
                    rec["Question"] = str;
                    first = false;
                }
                else
                {
                    // Every part after the first is added to the Answer.
                    rec["Answer"] = (rec.ContainsKey("Answer") ? rec["Answer"] : "") + str;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Each flag line starts a new part of the card; the flag line itself is not kept.
    /// </summary>
    static List<Card> SplitCards(string[] lines, string[] Flags)
    {
        List<Card> ret = new List<Card>();
        for (int i = 0; i < lines.Length; i++)
        {
            // keep becomes true only once some part's lines are stored, so a card none of whose
            // parts got lines is dropped.
            var keep = false;
            int j = 0;
            var card = new Card();

            List<string> partLines = new List<string>();
            // Stays -1 until the first flag line, so any lines before it are ignored.
            int partIndex = -1;
            while (j < lines.Length - i)
            {
                var result = false;
                // A --- line ends the card: the open part's lines are stored, j++ consumes the
                // line and scanning stops. A part's lines reach card.Parts only here or when the
                // next flag line is met.
                if (lines[i + j].StartsWith(@"---"))
                {
                    if (partIndex != -1 && partLines.Count > 0)
                    {
                        card.Parts[partIndex].lines = partLines;
                        partLines = new List<string>();
                        keep = true;
                    }
                    j++;
                    break;
                }

                for (int z = 0; z < Flags.Length; z++)
                {
                    if (lines[i + j].StartsWith(Flags[z]))
                    {
                        // Stores the lines of the part being closed; a part that collected no
                        // lines keeps its empty list.
                        if (partIndex != -1 && partLines.Count > 0)
                        {
                            card.Parts[partIndex].lines = partLines;
                            partLines = new List<string>();
                            keep = true;
                        }
                        card.Parts.Add(new Card.Part());
                        partIndex = card.Parts.Count - 1;
                        result = true;
                    }

                }
                if (!result)
                    if (partIndex >= 0)
                    {
                        partLines.Add(lines[i + j]);
                    }
                j++;
            }
            // Moves i past every line this card consumed, so with the loop's i++ the next card
            // starts after the --- line. Example: lines ### Q, what, ### A, yes, --- give j = 5, i
            // becomes 4 and then 5, and one card with parts [what] and [yes].
            i = i + j - 1;
            if (keep)
                ret.Add(card);
        }
        return ret;
    }

    static void ConvertToAnkiJax(List<Card> cards)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            for (int j = 0; j < cards[i].Parts.Count; j++)
            {
                for (int n = 0; n < cards[i].Parts[j].lines.Count; n++)
                {

                    StringBuilder sb = new StringBuilder(cards[i].Parts[j].lines[n]);

                    // Reset for each line, so a math span cannot carry over onto the next line.
                    var mathOpen = false;

                    for (int ii = 0; ii < sb.Length; ii++)
                    {
                        if (sb[ii] == '$')
                        {
                            // $$ becomes \[ or \] by overwriting both chars, so the length is
                            // unchanged: $$y$$ gives \[y\].
                            if (ii + 1 < sb.Length && sb[ii + 1] == '$')
                            {
                                if (mathOpen)
                                {
                                    sb[ii] = '\\';
                                    sb[ii + 1] = ']';
                                    mathOpen = false;
                                }
                                else
                                {
                                    sb[ii] = '\\';
                                    sb[ii + 1] = '[';
                                    mathOpen = true;
                                }
                            }
                            else// single $
                            {
                                // A single $ is overwritten with a backslash and the bracket is
                                // inserted after it; the loop then steps onto the inserted char,
                                // which is not $. Example: a $x$ gives a \(x\).
                                if (mathOpen)
                                {
                                    sb[ii] = '\\';
                                    sb.Insert(ii + 1, ')');
                                    mathOpen = false;
                                }
                                else
                                {
                                    sb[ii] = '\\';
                                    sb.Insert(ii + 1, '(');
                                    mathOpen = true;
                                }
                            }
                        }
                    }
                    sb.Append(@"<br>");
                    cards[i].Parts[j].lines[n] = sb.ToString();

                }

            }
        }
    }


}

/// <summary>
/// Holds one card's parts in order; GetData maps the first part to Question and the rest to Answer.
/// </summary>
class Card
{
    public List<Part> Parts = new List<Part>();
    public class Part
    {
        public List<string> lines = new List<string>();
    }
}
