/*
 * rcd holds one table cell: its text, its row and cell position, and its column and row spans. The
 * constructor sets all of them and takes the column span before the row span.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


public class rcd{
    public string data;
    public int rowNum=0;
    public int cellNum=0;
    public int colspan = 0;
    public int rowspan = 0;
    public rcd(int row, int cell, int cspan, int rspan, string title)
    {
        rowNum=row;
        cellNum = cell;
        colspan = cspan;
        rowspan = rspan;
        data = title;
    }
}
