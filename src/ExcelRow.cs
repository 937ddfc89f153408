/*
 * One sheet row: RowNum plus RowData, which maps cell addresses such as "A1" to their text.
 */
using System.Collections.Generic;
public class ExcelRow
{
  
        public string RowNum
        {
            get;
            set;
        }

        public Dictionary<string,string> RowData {
            get;
            internal set;
        }

        public ExcelRow()
        {
            
        }
   

}
