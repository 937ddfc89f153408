#region Using Directives
using System;

#endregion

/// <summary>
/// Table column used to mantain DBF table schema.
/// </summary>
public class DbfColumn
{
    #region Enums

    /// <summary>
    /// These values are internal only; the type letter stored in the file comes from
    /// ColumnTypeChar.
    /// </summary>
    public enum DbfColumnType
    {
        /// <summary>
        /// ASCII char data [0 - 255]	
        /// </summary>
        Character = 0,
        /// <summary>
        /// Stored as ASCII digits representing the number.
        /// </summary>
        Number = 1,
        /// <summary>
        /// Logical data indicated the values of true or false. Values can be
        /// stored as; T,t,Y,y or F,f,N,n. Nulls are stored as ? and 
        /// uninitialed values are stored as spaces.
        /// </summary>
        Boolean = 2,
        /// <summary>
        /// Stored as a string in YYYYMMDD format.
        /// </summary>
        Date = 3,
        /// <summary>
        /// 10 digits representing a .dbt block number. The number is 
        /// stored a an ASCII string with leading spaces. All empty (but not blank) 
        /// MEMO fields contain ASCII spaces. This is the only dbf column that can
        /// not be created by this class instance.
        /// </summary>
        Memo = 4,
        /// <summary>
        /// Binary. This is an internal data type only designed to store 
        /// the WGS84 geometry as bytes rather than ASCII text.  It is not
        /// supported outside of simple geometry. Best not to use.
        /// </summary>
        Binary = 5,
        /// <summary>
        /// 4 Byte Integer;  MaxValue = 2147483647 MinValueOf = -2147483647
        /// </summary>
        Integer = 6,
        /// <summary>
        /// Stored as simple ascii text. Can be negative. 
        /// </summary>
        Float = 7
    }

    #endregion

    #region Private Members

    private string _name;
    private DbfColumnType _type;
    internal int _dataAddress = 0;

    private int _length;
    private int _decimalCount;

    #endregion

    #region Constructors

    /// <summary>
    /// This is the main Constructor.  This specifies the complete construction
    /// of a field.  This might be used if you know you need a fixed length
    /// for specific operations with dbf files you are intending to read, 
    /// like if you are using OleDb.
    /// </summary>
    /// <param name="sName">The field name.</param>
    /// <param name="type">The field <see cref="DbfColumn.DbfColumnType">type</see>.</param>
    /// <param name="nLength">The field length.</param>
    /// <param name="nDecimals">The field decimal precision.</param>
    public DbfColumn(string sName, DbfColumnType type, int nLength, int nDecimals)
    {
        // Name goes through the property setter, so an empty name or one over 11 characters throws
        // here.
        Name = sName;
        _type = type;
        this._length = nLength;
        // Decimals are kept only for Number and Float; every other type stores 0.
        if (type == DbfColumnType.Number || type == DbfColumnType.Float)
		{
			this._decimalCount = nDecimals;
		}
		else { this._decimalCount = 0; }
        // The length must leave room for the point and a leading digit. Example: length 10 with 9
        // decimals becomes 11, and length 3 with 2 decimals becomes 4.
        if (_decimalCount > 0 && _length - _decimalCount <= 1) //if precision is 10.9, you have '10' but you need 11 for the '.' 
        {
            _length = _decimalCount + 2;
            Logger.LogWeb(Logger.Priority.TRACE, "precision fix");
        }

        // Fixed-width types ignore the requested length: Integer 4, Binary 1, Date 8, Memo 10,
        // Boolean 1.
        if (this._type == DbfColumnType.Integer)
            this._length = 4;
        if (this._type == DbfColumnType.Binary)
            this._length = 1;
        if (this._type == DbfColumnType.Date)
            this._length = 8;
        if (this._type == DbfColumnType.Memo)
            this._length = 10;
        if (this._type == DbfColumnType.Boolean)
            this._length = 1;
        // Only Character, Number and Float can reach here with zero or a negative length; such a
        // length becomes 255.
        if (this._length <= 0)
            this._length = 255;    // default to max length
        else
        {
            // Number and Float are capped at 255. Character and Binary may exceed 255 and are
            // reset to 255 only above 65535.
            switch(type)
            {
                case DbfColumnType.Character:
                case DbfColumnType.Binary:
                    break;
                default:
                    if (this._length > 255)
                        this._length = 255;
                    break;
            }
        }

        if ( type == DbfColumnType.Character || type == DbfColumnType.Binary )
        {
            if (this._length > ushort.MaxValue)
                this._length = 255;
        }

    }

    /// <summary>
    /// Used by the dbf file reader only.
    /// </summary>
    /// <param name="sName"></param>
    /// <param name="type"></param>
    /// <param name="nLength"></param>
    /// <param name="nDecimals"></param>
    /// <param name="nDataAddress"></param>
    internal DbfColumn(string sName, DbfColumnType type, int nLength, int nDecimals, int nDataAddress)
        : this(sName, type, nLength, nDecimals)
    {
        // Byte offset of this column inside a record, as supplied by the reader.
        this._dataAddress = nDataAddress;
    }

    /// <summary>
    /// This basic simple constructor can be used to specify a simple field, 
    /// but only some data types are available for this e.g. DateTime, bool.  Numeric
    /// and Character data have several attributes and thus, must be constructed using a 
    /// more verbose constructor.  
    /// </summary>
    /// <param name="sName">The Field name.</param>
    /// <param name="type">The <see cref="DbfColumn.DbfColumnType">DbfType</see> of field.</param>
    public DbfColumn(string sName, DbfColumnType type)
        : this(sName, type, 0, 0)
    {
        // The main constructor has already run, so a bad name throws before this type check.
        switch (type)
        {
            // these types should not use this constructor.
            case DbfColumnType.Number:
            case DbfColumnType.Float:
            case DbfColumnType.Character:
                throw new Exception("For number and character field types you must specify Length and Decimal Precision.");
        }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Field Name
    /// </summary>
    public string Name
    {
        get { return _name; }
        set 
        {
            if (string.IsNullOrEmpty(value))
                throw new Exception("Field names must be at least one char long and can not be null.");
            if (value.Length > 11)
                throw new Exception("Field names can not be longer than 11 chars.");
            _name = value; 
        }
    }

    /// <summary>
    /// The field <see cref="DbfColumn.DbfColumnType">data type</see>.
    /// </summary>
    public DbfColumnType ColumnType
    {
        get { return _type; }
    }

    /// <summary>
    /// The columns DBF storage <see cref="DbfColumn.DbfColumnType">type</see> character.
    /// Specifically, C, N, B, L, F, or M.  This is helpful
    /// </summary>
    public char ColumnTypeChar
    {
        // This single-letter code is the one written to the header; GetDbaseType(char) maps it
        // back.
        get
        {
            switch (this._type)
            {
                case DbfColumnType.Number:
                    return 'N';
                case DbfColumnType.Character:
                    return 'C';
                case DbfColumnType.Binary:
                    return 'B';
                case DbfColumnType.Boolean:
                    return 'L';
                case DbfColumnType.Date:
                    return 'D';
                case DbfColumnType.Integer:
                    return 'I';
                case DbfColumnType.Memo:
                    return 'M';
                case DbfColumnType.Float:
                    return 'F';
                default:
                    throw new Exception("Unrecognized field type!");
            }
        }
    }

    /// <summary>
    /// DataAddress is provided internally so the DataRecord knows what
    /// file stream seek position corresponds to the first byte in this
    /// column.  This is indexed as 0.
    /// </summary>
    public int DataAddress
    {
        get { return this._dataAddress; }
    }

    /// <summary>
    /// Field Length.
    /// </summary>
    public int Length
    {
        get { return this._length; }
    }

    /// <summary>
    /// This is the number of decimals specified.  This value
    /// is only valid for Character or Numbers, but returns 0 for other
    /// methods.
    /// </summary>
    public int DecimalCount
    {
        get { return this._decimalCount; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Use this to find the corressponding dbf data type given a System.Type field.
    /// Throws an exception if it can not.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static DbfColumnType GetDbaseType(Type type)
    {
        // Only these four .NET types are mapped; int, decimal and all others throw. Both double
        // and float become Number.
        if (type == typeof(string))
            return DbfColumnType.Character;
        if (type == typeof(double) || type == typeof(float))
            return DbfColumnType.Number;
        if (type == typeof(bool))
            return DbfColumnType.Boolean;
        if (type == typeof(DateTime))
            return DbfColumnType.Date;

        throw new NotSupportedException(string.Format("{0} does not have a corresponding dbase type.", type.Name));
    }

    /// <summary>
    /// Use this to find the corresponding dbf data type given the dbf type character.
    /// Designed for PROGRAMMER READABILITY, this is NOT case sensitive, which differes from the
    /// dbf specifications.
    /// Thows an exception for illegal characters.
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public static DbfColumnType GetDbaseType(char c)
    {
        // Lower-case letters are accepted as well.
        switch (c.ToString().ToUpper())
        {
            case "C":
                return DbfColumnType.Character;
            case "N":
                return DbfColumnType.Number;
            case "B":
                return DbfColumnType.Binary;
            case "L":
                return DbfColumnType.Boolean;
            case "D":
                return DbfColumnType.Date;
            case "I":
                return DbfColumnType.Integer;
            case "M":
                return DbfColumnType.Memo;
            case "F":
                return DbfColumnType.Float;
            default:
                throw new NotSupportedException(string.Format("{0} does not have a corresponding dbase type.", c));
        }
    }

    /// <summary>
    /// Returns a DbfColumn suitable for use a a WkbGeometry container.
    /// </summary>
    /// <returns></returns>
    public static DbfColumn ShapeField()
    {
        // The main constructor forces Binary columns to length 1.
        return new DbfColumn("Geometry", DbfColumnType.Binary);
    }

    public static DbfColumn IdField()
    {
        // Integer columns are always 4 wide.
        return new DbfColumn("Row", DbfColumnType.Integer);
    }

    public object Clone()
    {
        // Shallow copy; the fields are value types and an immutable string, so the clone shares no
        // mutable state.
        return this.MemberwiseClone();
    }

    #endregion
}
