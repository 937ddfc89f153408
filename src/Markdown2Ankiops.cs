/*
 * Presets the option map so the "Question" column feeds the question and "Answer" the first
 * answer; the other setters do nothing.
 */
using System.Collections.Generic;
using System.Windows;

public class Markdown2Ankiops : IOptionSetter
{

    public void SetHash(Dictionary<string, string> ops)
    {

    }

    public void SetOps(Dictionary<string, object> ops)
    {
        ops["SelectedColumn4Question"] = "Question";
        ops["SelectedColumn4Answer1"] = "Answer";
    }

    public void SetViz(Dictionary<string, Visibility> viz)
    {

    }
}
