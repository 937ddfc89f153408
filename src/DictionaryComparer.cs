/*
 * Compares string dictionaries by content for use as an equality comparer: same count, same keys
 * and equal values, with two null values counting as equal.
 */
using System;
using System.Collections.Generic;

public class DictionaryComparer:IEqualityComparer<Dictionary<string, string>>
{
    public bool Equals(Dictionary<string, string> x, Dictionary<string, string> y)
    {
        bool ret = false;
        try
        {
            // A null on either side, including both, gives not equal.
            if (x == null || y == null)
            {
                return ret;
            }
            ret = x.Count == y.Count;
            if (ret)
            {
                foreach (var key in x.Keys)
                {
                    if (!y.ContainsKey(key))
                    {
                        ret = false;
                        break;
                    }
                    if (x[key] == null && y[key]==null)
                    {
                        continue;
                    }
                    if (x[key] == null || !x[key].Equals(y[key]))
                    {
                        ret = false;
                        break;
                    }
                }
                
            }
        }
        catch (Exception e)
        {
            // Any exception is passed to the manager, and the result reached so far is returned.
            Manager.getInstance().HandleException(e);
            
        }
        return ret;
    }

    /// <summary>
    /// Every dictionary gets the same hash, so hash-based collections fall back to Equals for each
    /// comparison.
    /// </summary>
    public int GetHashCode(Dictionary<string, string> obj)
    {
        return -1;
    }
}
