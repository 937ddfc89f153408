/*
 * Provides empty virtual hooks for the hash, option and visibility dictionaries, so subclasses
 * override only the ones they change.
 */
using System.Collections.Generic;
using System.Windows;

public class BaseSetter : IOptionSetter{

    public virtual void SetHash(Dictionary<string, string> ops)
    {
    }

    public virtual void SetOps(Dictionary<string, object> ops)
    {
    }

    public virtual void SetViz(Dictionary<string, Visibility> viz)
    {
    }
}
