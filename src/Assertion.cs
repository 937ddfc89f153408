/*
 * Assertion helpers that check a condition and, when it fails, throw an AssertionException
 * carrying the given message. The format overloads build that message with string.Format from a
 * pattern and arguments. ThrowWithUrl also stores a URL in GoUrl so that the code catching the
 * exception can read it. Throw(Exception) rethrows whatever exception it is given, unchanged.
 */
using System;

public class AssertionException : Exception
{
    /// <summary>
    /// Only ThrowWithUrl sets this here; the other throw helpers leave it null.
    /// </summary>
    public string GoUrl { set; get; }

    public AssertionException(String m, Exception i) : base(m,i)
    {

    }

    public AssertionException() { }
    public AssertionException(string msg) : base(msg) { }
    /// <summary>
    /// The message goes through string.Format, so unmatched braces or a missing argument raise a
    /// FormatException instead of the assertion.
    /// </summary>
    public AssertionException(string msg,params object[] obj) : base(string.Format(msg,obj)) { }
}

public class Assertions
{
    /// <summary>
    /// Formats first and then calls the single-string overload, e.g. ("Missing {0}", "file") throws
    /// "Missing file".
    /// </summary>
    public static void Throw(string message, params string[] objs)
    {
        Throw(string.Format(message, objs));
    }

    public static void Throw(Exception exception)
    {
        throw exception;
    }

    public static void ThrowWithUrl(string message, string Url)
    {
        AssertionException aex = new AssertionException(message);
        aex.GoUrl = Url;
        throw aex;
    }

    public static void Throw(string message)
    {
        throw new AssertionException(message);
    }

    /// <summary>
    /// When parsing fails, TryParse leaves result at 0, but the throw means callers never see that
    /// value.
    /// </summary>
    public static void IsInt(string num, string Message, out int result)
    {
        if (!int.TryParse(num, out result))  
            Throw(Message);
    }

    public static void IsTrue(bool evaluation, string format, params string[] objects)
    {
        if (!evaluation)
        {
            Throw(format, objects);
        }
    }

    public static void IsFalse(bool evaluation, string format, params string[] objects)
    {
        if (evaluation)
        {
            Throw(format, objects);
        }
    }

    public static void IsTrue(bool evaluation, string message)
    {
        if (!evaluation)
        {
            Throw(message);
        }
    }

    public static void IsTrue(bool evaluation, Exception exception)
    {
        if (!evaluation)
        {
            Throw(exception);
        }
    }

     

    public static void IsNotNull(object evaluation, string message)
    {
        if (evaluation == null)
        {
            Throw(message);
        }
    }

    public static void IsNotNullOrWhiteSpace(string evaluation, string message)
    {
        if (String.IsNullOrWhiteSpace(evaluation))
        {
            Throw(message);
        }
    }

    /// <summary>
    /// Stops at the first null argument; an empty argument list passes without a throw.
    /// </summary>
    public static void AllNotNull(string message, params Object[] evaluation)
    {
        foreach (var eval in evaluation)
        {
            IsNotNull(eval, message);
        }
    }

    public static void AllNonEmptyString(string message, params Object[] evaluation)
    {
        foreach (var eval in evaluation)
        {
            // The null check comes first so that ToString below is never called on a null
            // argument.
            IsNotNull(eval, message);
            NonEmptyString(eval.ToString(), message);
        }
    }

    public static void NonEmptyString(string str, string message)
    {
        if (str==null || str.Trim().Length < 1)
        {
            Throw(message);
        }
    }
}
