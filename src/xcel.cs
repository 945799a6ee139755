/*
 * Builds an Excel XML spreadsheet from a DataSet and streams it to the browser as an .xls
 * download. makeDom creates the Workbook root with its namespace declarations, appends a fixed set
 * of styles, then adds one Worksheet per DataTable through makeSheet. Each sheet gets a merged
 * title row, a header block, then one row per DataRow. Header cells queued with makeCell replace
 * the column-name header on every table. The DataSet constructor builds at once, so to use custom
 * headers, create an empty instance, set dataset, call makeCell, then call Run.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

public class Xcel {
    /// <summary>
    /// Namespace URIs declared on the Workbook root; every attribute written by
    /// __makeNsSpreadsheetNode is put in nsSpreadsheet, and the font Family attribute in nsExcel.
    /// </summary>
    private string nsOffice = "urn:schemas-microsoft-com:office:office";
    private string nsHTML = "http://www.w3.org/TR/REC-html40";
    private string nsExcel = "urn:schemas-microsoft-com:office:excel";
    private string nsSpreadsheet = "urn:schemas-microsoft-com:office:spreadsheet";

    /// <summary>
    /// Holds the document from the last makeDom call; it stays null until Run or the DataSet
    /// constructor builds it.
    /// </summary>
    private XmlDocument _dom;
    public XmlDocument dom {
        get { return _dom; }
    }

    /// <summary>
    /// Can only be set from outside; makeDom reads it and download disposes it.
    /// </summary>
    private DataSet _ds;
    public DataSet dataset {
        set { _ds = value; }
    }

    /// <summary>
    /// Header records are read back by makeSheet in the order they were added; nothing here clears
    /// them, so a later Run reuses them for every table.
    /// </summary>
    private ArrayList headerCells = new ArrayList();
    /// <summary>
    /// Only queues a record; nothing is written to the document until makeDom runs.
    /// </summary>
    public void makeCell (int lineNum, int cellNum, int colspan, int rowspan, string title) {
        headerCells.Add( new rcd (lineNum, cellNum, colspan, rowspan, title) );
    }

    //--------------------------------------------
    // constructor
    //--------------------------------------------
    public Xcel() {
    }

    /// <summary>
    /// Builds only when a DataSet has been set, otherwise dom is left as it was; each call replaces
    /// _dom with a fresh build.
    /// </summary>
    public void Run() {
        if (_ds != null) makeDom();
    }

    //--------------------------------------------
    // constructor
    //--------------------------------------------
    public Xcel(DataSet ds) {
        dataset = ds;   // table 생성 후 넣어 주어라.
        // Builds immediately, so header cells added with makeCell after this constructor appear
        // only if Run is called again.
        makeDom();
    }

    /// <summary>
    /// Replaces the current response with the serialized workbook as an attachment named fileName
    /// plus .xls, so dom must already be built. It then disposes the DataSet and ends the response,
    /// so later code in the same request does not run.
    /// </summary>
    public void download(string fileName) {
        HttpContext ctx = HttpContext.Current;
        ctx.Response.Clear();
        ctx.Response.Charset = "";
        ctx.Response.AddHeader("content-disposition", "attachment;filename=" + fileName + ".xls");
        ctx.Response.ContentType = "application/vnd.ms-excel";

        // OuterXml includes the XML declaration and the mso-application processing instruction
        // loaded in makeDom, which mark the download as an Excel spreadsheet.
        ctx.Response.Write(dom.OuterXml);

        _ds.Dispose();
        ctx.Response.End();
    }

    private void makeDom() {
        _dom = new XmlDocument();
        // Workbook is created without a namespace; its namespace declarations are added below as
        // plain attributes.
        _dom.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><?mso-application progid=\"Excel.Sheet\"?><Workbook />");

        // root must be set before makeSheet runs, because every Worksheet is appended to it.
        root = dom.DocumentElement;
        root.SetAttribute("xmlns", nsSpreadsheet);
        root.SetAttribute("xmlns:o", nsOffice);
        root.SetAttribute("xmlns:x", nsExcel);
        root.SetAttribute("xmlns:ss", nsSpreadsheet);
        root.SetAttribute("xmlns:html", nsHTML);

        // Styles is appended before any Worksheet, so the IDs that cells refer to (s65, s66, s76,
        // s114) are defined ahead of them.
        setStyle(root);

        // Sheets follow DataSet table order; an empty Tables collection yields a workbook that
        // holds only styles.
        foreach (DataTable dt in _ds.Tables) {
            makeSheet(dt);
        }
    }


    private XmlElement root;
    /// <summary>
    /// Writes one Worksheet: a title row, a header block, then the data rows, in that order.
    /// </summary>
    private void makeSheet(DataTable dt) {

        XmlElement worksheet = __makeNsSpreadsheetNode(root, "Worksheet", "Name:" + dt.TableName);
        XmlElement table = __node(worksheet, "Table");
        table.SetAttribute("FullColumns", nsExcel, "1");
        table.SetAttribute("FullRows", nsExcel, "1");
        // MergeAcross counts the extra cells covered, so for a five-column table the title cell
        // gets MergeAcross 4 and spans all five columns.
        XmlElement r = __makeNsSpreadsheetNode(__node(table, "Row"), "Cell", "MergeAcross:" + (dt.Columns.Count - 1).ToString() + ",StyleID:s65");
        __makeNsSpreadsheetNode(r, "Data", "Type:String").InnerText = dt.TableName;

        // 만약에 ArrayList에 아이템이 있으면
        if (headerCells.Count > 0) {
            XmlElement row = __node(table, "Row");
            // lnum is the rowNum of the row being filled; it starts at 1 to match the row just
            // created.
            int lnum = 1;

            for (int i = 0; i < headerCells.Count; i++) {
                rcd re = (rcd)headerCells[i];

                // A new Row starts whenever rowNum differs from the previous record's, so records
                // must be grouped by row: rowNum 1,1,2,2 gives two rows, while 1,2,1 gives three.
                if (re.rowNum != lnum) {
                    row = __node(table, "Row");
                    lnum = re.rowNum;
                }

                XmlElement cell = __makeNsSpreadsheetNode(row, "Cell", "StyleID:s76");
                // A zero span leaves the attribute off; merge values count extra cells, so rowspan
                // 1 makes the cell cover two rows.
                if (re.rowspan > 0) cell.SetAttribute("MergeDown", nsSpreadsheet, re.rowspan.ToString());
                if (re.colspan > 0) cell.SetAttribute("MergeAcross", nsSpreadsheet, re.colspan.ToString());
                // Index is a 1-based column position; it lets a cell skip columns already taken by
                // a cell merged down from an earlier header row.
                if (re.cellNum > 0) cell.SetAttribute("Index", nsSpreadsheet, re.cellNum.ToString());
                __makeNsSpreadsheetNode(cell, "Data", "Type:String").InnerText = re.data;
            }
        }
        else {
            // Without queued header cells, a single header row lists the column names in column
            // order.
            XmlElement row = __node(table, "Row");
            foreach (DataColumn dc in dt.Columns) __makeNsSpreadsheetNode(__makeNsSpreadsheetNode(row, "Cell", "StyleID:s76"), "Data", "Type:String").InnerText = dc.ColumnName;
        }

        // Each DataRow becomes one Row with one Cell per column, so every data row has one cell
        // for each column of the table.
        foreach (DataRow dr in dt.Rows) {
            XmlElement row = __node(table, "Row");
            foreach (DataColumn dc in dt.Columns) {
                // Only Double and Int32 columns become numbers, written with a culture-free
                // decimal point. Nulls, Decimal, Int64, dates and all other types are written as text.
                if ((dc.DataType == Type.GetType("System.Double") || dc.DataType == Type.GetType("System.Int32")) && dr[dc] != DBNull.Value) {
                    // s114 uses the Currency number format, so Excel shows these values as
                    // currency.
                    __makeNsSpreadsheetNode(__makeNsSpreadsheetNode(row, "Cell", "StyleID:s114"), "Data", "Type:Number").InnerText = Convert.ToString(dr[dc], System.Globalization.CultureInfo.InvariantCulture);
                }
                else {
                    // DBNull.Value converts to an empty string, so a null gives an empty bordered
                    // text cell.
                    __makeNsSpreadsheetNode(__makeNsSpreadsheetNode(row, "Cell", "StyleID:s66"), "Data", "Type:String").InnerText = dr[dc].ToString();
                }
            }
        }
    }

    /// <summary>
    /// Cells refer to these styles only by ID string, so changing an ID here also means changing
    /// the matching StyleID text in makeSheet.
    /// </summary>
    private void setStyle(XmlElement root) {

        XmlElement styles = __node(root, "Styles");

        // s18 is the Currency style that s89 and s114 name as their Parent.
        XmlElement currency = __makeNsSpreadsheetNode(__makeNsSpreadsheetNode(styles, "Style", "ID:s18,Name:Currency"), "NumberFormat", "Format:Currency");


        // s65 gives the sheet title row its 18-point bold font.
        XmlElement s65 = __style(styles, "s65");
        __styleFont(s65, "Calibri", "Swiss", 18, "#000000", true);

        XmlElement s66 = __style(styles, "s66");
        __styleBorder(s66, true, true, true, true);

        // s76 is centred, wrapped, bold, bordered on all four sides and filled; makeSheet gives it
        // to every header cell.
        XmlElement s76 = __style(styles, "s76");
        __styleCenterAlignment(s76, true);
        __styleFont(s76, "Calibri", "Swiss", 11, "#000000", true);
        __styleBorder(s76, true, true, true, true);
        __makeNsSpreadsheetNode(s76, "Interior", "Color:#E6B9B8,Pattern:Solid");     //연핑크


        XmlElement s77 = __style(styles, "s77");
        __styleCenterAlignment(s77, true);
        __styleFont(s77, "Calibri", "Swiss", 11, "#000000", true);
        __makeNsSpreadsheetNode(s77, "Interior", "Color:#E6B9B8,Pattern:Solid");     //연핑크
        __styleBorder(s77, true, true, true, true);

        XmlElement s78 = __style(styles, "s78");
        __styleFont(s78, "Calibri", "Swiss", 11, "#000000", true);

        XmlElement s81 = __style(styles, "s81");
        __styleFont(s81, "Calibri", "Swiss", 11, "#000000", true);
        __makeNsSpreadsheetNode(s81, "Interior", "Color:#FFFF00,Pattern:Solid");

        XmlElement s83 = __style(styles, "s83");
        __styleCenterAlignment(s83, false);
        __styleFont(s83, "Calibri", "Swiss", 11, "#000000", true);
        __makeNsSpreadsheetNode(s83, "Interior", "Color:#FFFF00,Pattern:Solid");

        XmlElement s84 = __style(styles, "s84");
        __styleCenterAlignment(s84, false);
        XmlElement s84borders = __node(s84, "Borders");
        __makeNsSpreadsheetNode(s84borders, "Border", "Position:Bottom,LineStyle:Continuous,Weight:2");
        __makeNsSpreadsheetNode(s84, "Interior", "Color:#FFFF00,Pattern:Solid");

        XmlElement s88 = __style(styles, "s88");
        __styleFont(s88, "Calibri", "Swiss", 11, "#0070C0", true);

        XmlElement s89 = __makeNsSpreadsheetNode(styles, "Style", "ID:s89,Parent:s18");
        __styleBorder(s89, true, true, true, true);
        __makeNsSpreadsheetNode(s89, "NumberFormat", "Format:Currency");

        XmlElement s95 = __style(styles, "s95");
        __styleCenterAlignment(s95, false);
        __styleBorder(s95, true, true, true, true);
        __styleFont(s95, "Calibri", "Swiss", 11, "#000000", true);
        __makeNsSpreadsheetNode(s95, "Interior", "Color:#FAC090,Pattern:Solid");

        XmlElement s98 = __style(styles, "s98");
        __styleFont(s98, "Calibri", "Swiss", 11, "#000000", true);
        __makeNsSpreadsheetNode(s98, "Interior", "Color:#FFFF00,Pattern:Solid");

        XmlElement s101 = __style(styles, "s101");
        __styleCenterAlignment(s101, false);
        __styleBorder(s101, true, true, true, true);
        __styleFont(s101, "Calibri", "Swiss", 11, "#000000", true);
        __makeNsSpreadsheetNode(s101, "Interior", "Color:#FCD5B4,Pattern:Solid");

        XmlElement s113 = __style(styles, "s113");
        __styleBorder(s113, true, true, true, true);
        __styleFont(s113, "Calibri", "Swiss", 11, "#000000", true);
        __makeNsSpreadsheetNode(s113, "Interior", "Color:#FFFF00,Pattern:Solid");

        XmlElement s114 = __makeNsSpreadsheetNode(styles, "Style", "ID:s114,Parent:s18");
        __styleBorder(s114, true, true, true, true);
        __styleFont(s114, "Calibri", "Swiss", 11, "#000000", false);
        __makeNsSpreadsheetNode(s114, "NumberFormat", "Format:Currency");

        XmlElement s115 = __style(styles, "s115");
        __styleBorder(s115, true, true, true, true);
        __styleFont(s115, "Calibri", "Swiss", 11, "#000000", true);
    }

    /// <summary>
    /// Family belongs to the Excel namespace rather than nsSpreadsheet, so it is set on the
    /// returned Font element separately. Example: size 11 with bold true writes Size 11 and Bold 1.
    /// </summary>
    private void __styleFont(XmlElement parent, string font, string family, int size, string color, bool bold) {
        __makeNsSpreadsheetNode(parent, "Font", string.Format("FontName:{0},Size:{1},Color:{2},Bold:{3}", font, size.ToString(), color, bold ? "1" : "0")).SetAttribute("Family", this.nsExcel, family);
    }

    /// <summary>
    /// The empty values string gives a Borders element with no attributes; each true flag then adds
    /// one thin continuous Border for that side.
    /// </summary>
    private void __styleBorder(XmlElement style, bool top, bool bottom, bool left, bool right) {
        XmlElement borders = __makeNsSpreadsheetNode(style, "Borders", "");

        if (bottom) __makeNsSpreadsheetNode(borders, "Border", "Position:Bottom,LineStyle:Continuous,Weight:1");
        if (left) __makeNsSpreadsheetNode(borders, "Border", "Position:Left,LineStyle:Continuous,Weight:1");
        if (right) __makeNsSpreadsheetNode(borders, "Border", "Position:Right,LineStyle:Continuous,Weight:1");
        if (top) __makeNsSpreadsheetNode(borders, "Border", "Position:Top,LineStyle:Continuous,Weight:1");
    }

    private void __styleCenterAlignment(XmlElement parent, bool wrap) {
        // Always centres both ways; wrap only selects WrapText 1 or 0.
        __makeNsSpreadsheetNode(parent, "Alignment", ("Horizontal:Center,Vertical:Center,WrapText:" + (wrap ? "1" : "0")));
    }

    private XmlElement __style(XmlElement styles, string id) {
        return __makeNsSpreadsheetNode(styles, "Style", "ID:" + id);
    }

    /// <summary>
    /// Creates an element with no namespace and no attributes and appends it before returning, so
    /// the caller gets a node that is already in the tree.
    /// </summary>
    private XmlElement __node(XmlElement parent, string node) {
        XmlElement retVal = _dom.CreateElement(node);
        parent.AppendChild(retVal);
        return retVal;
    }
    /// <summary>
    /// values is "Name:Value,Name:Value". Names and values must not contain ',' or ':'. An empty
    /// string adds no attributes, and an item without ':' makes nameValue[1] throw.
    /// </summary>
    private XmlElement __makeNsSpreadsheetNode(XmlElement parent, string nodeName, string values) {
        XmlElement retVal = _dom.CreateElement(nodeName);
        if (values != "") {
            foreach (string pair in values.Split(',')) {
                string[] nameValue = pair.Split(':');
                // Each attribute goes into nsSpreadsheet; for example "ID:s89,Parent:s18" gives
                // the element ID s89 and Parent s18.
                retVal.SetAttribute(nameValue[0], nsSpreadsheet, nameValue[1]);
            }
        }
        parent.AppendChild(retVal);
        return retVal;
    }
}
