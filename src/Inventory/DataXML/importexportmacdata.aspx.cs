/*
 * Serves JSON responses for a MAC5 data import and export screen, choosing the work by the
 * "action" request parameter. Page_Load opens a database connection, reads the shop id from config
 * and staff and language ids from the request, and builds one inventory module object that every
 * handler uses. "upload" parses a comma-separated file into a list kept in session, "macv" renders
 * that list as grid rows, and "import" passes it to the module, so an upload must come first in
 * the same session. The three batch actions search document batches within a date range from the
 * query and serialize them.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web.Script.Serialization;

public partial class Inventory_DataXML_ImportExportMacData : System.Web.UI.Page
{
    /// <summary>
    /// Opens the connection below and is handed to the inventory module together with it.
    /// </summary>
    POSMySQL.POSControl.CDBUtil dbUtil = new POSMySQL.POSControl.CDBUtil();
    /// <summary>
    /// Replaced in Page_Load by the connection from EstablishConnection; Page_Unload closes
    /// whichever instance is held.
    /// </summary>
    MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection();

    POSInventoryPOROModule.POSInventoryPOROModule posInv;

    /// <summary>
    /// Filled by the module calls through ref; import sends it back as the message and logs it on
    /// failure.
    /// </summary>
    string refResultText = "";

    int staffId;
    int langId;
    string dbShopId = "0";
    /// <summary>
    /// Stays 0 when DBShopID is missing or not numeric, because that parse error is swallowed
    /// below.
    /// </summary>
    int defaultInv;

    string action = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        conn = dbUtil.EstablishConnection();

        try
        {
            dbShopId = System.Configuration.ConfigurationSettings.AppSettings["DBShopID"];
            defaultInv = int.Parse(dbShopId);
        }
        catch (Exception)
        {
        }

        // StaffID is required: a missing or non-numeric value throws here, before any action runs.
        // A missing LangID converts to 0.
        staffId = int.Parse(Request.Params.Get("StaffID"));
        langId = System.Convert.ToInt16(Request.Params.Get("LangID"));

        posInv = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, defaultInv, langId);

        // With no action parameter, and for any value not matched by the switch, no JSON is
        // written.
        if (Request.Params.Get("action") != null)
        {
            action = Request.Params.Get("action");
            switch (action)
            {
                case "macv":
                    GenJqGrid();
                    break;

                case "import":
                    ImportMacData();
                    break;

                case "upload":
                    ImportMacFile();
                    break;

                case "ExportTransfer":
                    ResponseTransBatchList();
                    break;

                case "rdoFranchiseTranfer":
                    ResponseFranTransBatchList();
                    break;

                case "rdoFranchiseRequest":
                    ResponseFranReqBatchList();
                    break;
            }
        }
    }

    /// <summary>
    /// Closes the connection at the end of each request, whichever action ran.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        conn.Close();
    }

    /// <summary>
    /// Builds the range start from d, m and y; an impossible combination such as m=13, or d=31 with
    /// m=4, throws ArgumentOutOfRangeException.
    /// </summary>
    private DateTime CreateDateFrom()
    {
        int day = int.Parse(Request.Params.Get("d"));
        int month = int.Parse(Request.Params.Get("m"));
        int year = int.Parse(Request.Params.Get("y"));

        DateTime dateFrom = new DateTime(year, month, day);
        return dateFrom;
    }

    /// <summary>
    /// Same as CreateDateFrom but reads the dt, mt and yt parameters for the range end.
    /// </summary>
    private DateTime CreateDateTo()
    {
        int day = int.Parse(Request.Params.Get("dt"));
        int month = int.Parse(Request.Params.Get("mt"));
        int year = int.Parse(Request.Params.Get("yt"));

        DateTime dateTo = new DateTime(year, month, day);
        return dateTo;
    }

    /// <summary>
    /// Lists franchise request batches in the date range; the grid is tagged with the
    /// btnExportFranchise action so the client knows which export it belongs to.
    /// </summary>
    protected void ResponseFranReqBatchList()
    {
        List <POSInventoryPOROModule.SearchDocumentBatchResult_Data> batches = posInv.ImportExportDataFromMAC5_SearchDocumentBatchDetail(POSInventoryPOROModule.ExportToMAC5DataType.FRANCHISE_REQUEST, CreateDateFrom(), CreateDateTo(), ref refResultText);
        // Page 1, total 0, and records set to the number of batches found.
        BatchJQGrid objBatchJQGrid = new BatchJQGrid(1, 0, batches.Count, "btnExportFranchise");

        objBatchJQGrid.rows = new List<BatchJQGrid.Rows>();

        foreach (var docBB in batches)
        {
            var row = new BatchJQGrid.Rows();
            row.DocumentBatchID = docBB.DocumentBatchID;
            row.DocumentShopID = docBB.DocumentShopID;
            row.BatchNumber = docBB.BatchNumber;
            // ToShortDateString follows the server's current culture, so the date text differs
            // between servers.
            row.BatchDate = docBB.BatchDate.ToShortDateString();
            row.BatchNote = docBB.BatchNote;
            objBatchJQGrid.rows.Add(row);
        }

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        string sJSON = serializer.Serialize(objBatchJQGrid);

        // Clearing first drops anything already buffered, so the body holds only the JSON.
        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sJSON);
    }


    /// <summary>
    /// Same as the franchise request list but searches FRANCHISE_TRANSFER batches; it reports the
    /// same btnExportFranchise action.
    /// </summary>
    protected void ResponseFranTransBatchList()
    {
        List<POSInventoryPOROModule.SearchDocumentBatchResult_Data> batches = posInv.ImportExportDataFromMAC5_SearchDocumentBatchDetail(POSInventoryPOROModule.ExportToMAC5DataType.FRANCHISE_TRANSFER, CreateDateFrom(), CreateDateTo(), ref refResultText);
        BatchJQGrid objBatchJQGrid = new BatchJQGrid(1, 0, batches.Count, "btnExportFranchise");

        objBatchJQGrid.rows = new List<BatchJQGrid.Rows>();

        foreach (var docBB in batches)
        {
            var row = new BatchJQGrid.Rows();
            row.DocumentBatchID = docBB.DocumentBatchID;
            row.DocumentShopID = docBB.DocumentShopID;
            row.BatchNumber = docBB.BatchNumber;
            row.BatchDate = docBB.BatchDate.ToShortDateString();
            row.BatchNote = docBB.BatchNote;
            objBatchJQGrid.rows.Add(row);
        }

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        string sJSON = serializer.Serialize(objBatchJQGrid);

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sJSON);
    }

    
    /// <summary>
    /// Lists batches of the DATA_IN_MAC5_FORMAT type and tags the grid with btnExportTransfer.
    /// </summary>
    protected void ResponseTransBatchList()
    {
        List<POSInventoryPOROModule.SearchDocumentBatchResult_Data> batches = posInv.ImportExportDataFromMAC5_SearchDocumentBatchDetail(POSInventoryPOROModule.ExportToMAC5DataType.DATA_IN_MAC5_FORMAT, CreateDateFrom(), CreateDateTo(), ref refResultText);
        BatchJQGrid objBatchJQGrid = new BatchJQGrid(1, 0, batches.Count, "btnExportTransfer");

        objBatchJQGrid.rows = new List<BatchJQGrid.Rows>();

        foreach (var docBB in batches)
        {
            var row = new BatchJQGrid.Rows();
            row.DocumentBatchID = docBB.DocumentBatchID;
            row.DocumentShopID = docBB.DocumentShopID;
            row.BatchNumber = docBB.BatchNumber;
            row.BatchDate = docBB.BatchDate.ToShortDateString();
            row.BatchNote = docBB.BatchNote;
            objBatchJQGrid.rows.Add(row);
        }

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        string sJSON = serializer.Serialize(objBatchJQGrid);

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sJSON);
    }
    
    /// <summary>
    /// JSON shape for the batch lists; JavaScriptSerializer writes the property names as keys, so
    /// renaming one changes what the client reads. BatchTypeName is never set by the handlers and
    /// goes out as null.
    /// </summary>
    class BatchJQGrid
    {
        public List<Rows> rows { get; set; }
        public int pager { get; set; }
        public int total { get; set; }
        public int records { get; set; }

        public string action { get; set; }

        public BatchJQGrid(int page, int total, int records, string action)
        {
            this.pager = page;

            this.total = total;
            this.records = records;
            this.action = action;
        }

        public class Rows
        {
            public int DocumentBatchID { get; set; }
            public int DocumentShopID { get; set; }
            public string BatchTypeName { get; set; }
            public string BatchDate { get; set; }
            public string BatchNumber { get; set; }
            public string BatchNote { get; set; }
        }

    }

    /// <summary>
    /// Sends the session list to the module's import call. With no list in session the reply is
    /// just "{}"; otherwise import is "1" or "0" with the module's message, and a failure is also
    /// written to the LogFiles folder two levels up.
    /// </summary>
    protected void ImportMacData()
    {
        StringBuilder results = new StringBuilder("{");

        if (Session["importMac5FromTextFileDataList"] != null)
        {
            List<POSInventoryPOROModule.ImportMAC5FromTextFile_Data> importMAC5Data = (List<POSInventoryPOROModule.ImportMAC5FromTextFile_Data>)Session["importMac5FromTextFileDataList"];

            if (posInv.ImportExportDataFromMAC5_ImportDRODocumentFromMAC5ToDatabase(importMAC5Data, ref refResultText))
            {
                // JavaScriptStringEncode escapes quotes, backslashes and control characters so the
                // message stays one JSON string.
                results.Append("\"import\":\"1\", \"msg\":\"" + HttpUtility.JavaScriptStringEncode(refResultText) + "\"");
            }
            else
            {
                results.Append("\"import\":\"0\", \"msg\":\"" + HttpUtility.JavaScriptStringEncode(refResultText) + "\"");
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles") + System.IO.Path.DirectorySeparatorChar, "ImportExportMacData", "ImportMacData", refResultText);

            }
        }

        results.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(results.ToString());

    }

    /// <summary>
    /// Builds the grid JSON by hand from the session list, with ids numbered from 1. Numbers use
    /// server-culture group separators: qty 1234.56 becomes "1,235" and priceperunit 3 becomes "3"
    /// while 1234.5 becomes "1,234.5". With no list, rows is an empty array.
    /// </summary>
    protected void GenJqGrid()
    {
        StringBuilder results = new StringBuilder();
        results.Append("{");
        results.Append("\"rows\":[");

        if (Session["importMac5FromTextFileDataList"] != null)
        {
            List<POSInventoryPOROModule.ImportMAC5FromTextFile_Data> importMAC5Data = (List<POSInventoryPOROModule.ImportMAC5FromTextFile_Data>) Session["importMac5FromTextFileDataList"];

            if (importMAC5Data.Count > 0)
            {

                for (int i = 0; i <= importMAC5Data.Count - 1; i++)
                {
                    results.Append("{\"id\": \"" + System.Convert.ToString(i + 1) + "\", \"invoiceno\":\"" + HttpUtility.JavaScriptStringEncode(importMAC5Data[i].InvoiceNo) + "\"," +
                                   "\"vendorcode\":\"" + HttpUtility.JavaScriptStringEncode(importMAC5Data[i].VendorCode) + "\"," +
                                   "\"docdate\":\"" + HttpUtility.JavaScriptStringEncode(importMAC5Data[i].DocumentDateString) + "\"," +
                                   "\"shopid\":\"" + importMAC5Data[i].ShopID + "\"," +
                                   "\"materialcode\":\"" + HttpUtility.JavaScriptStringEncode(importMAC5Data[i].MaterialCode) + "\"," +
                                   "\"qty\":\"" + string.Format("{0:#,#0}", importMAC5Data[i].Amount) + "\"," +
                                   "\"priceperunit\":\"" + string.Format("{0:#,#0.##}", importMAC5Data[i].PricePerUnit) + "\"," +
                                   "\"itemdiscount\":\"" + string.Format("{0:#,#0}", importMAC5Data[i].ItemDiscount) + "\"," +
                                   "\"vattype\":\"" + string.Format("{0:0}", importMAC5Data[i].VATType) + "\"}");     

                    // Adds a comma only between items, so two rows give ids "1" and "2" separated
                    // by one comma.
                    if (i < (importMAC5Data.Count - 1))
                    {
                        results.Append(",");
                    }
 
                }
            }
        }

        results.Append("]," );

        // Paging fields are fixed, and records is sent as an empty string, not a count.
        results.Append("\"pager\":\"1\", \"total\":0, \"records\":\"\"");
        results.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(results.ToString());
    }

    protected void GenMacFileGridView()
    {

    }

    /// <summary>
    /// Parses the first uploaded file line by line; blank lines are skipped and fields are split on
    /// commas with no quoting, so a comma inside a value shifts every later field.
    /// </summary>
    protected void ImportMacFile()
    {
        // One line for each item: InvoiceNo,VendorCode,DocumentDate (dd/MM/yyyy),ShopID,MaterialCode,Amount,PricePerUnit,ItemDiscount,VATType
        List<POSInventoryPOROModule.ImportMAC5FromTextFile_Data> importMAC5Data = new List<POSInventoryPOROModule.ImportMAC5FromTextFile_Data>();
        // Throws when the request carries no file.
        System.IO.StreamReader reader = new System.IO.StreamReader(Request.Files[0].InputStream);
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            if (line.Trim() == "")
                continue;
            string[] fields = line.Split(',');
            // A line with fewer than nine fields or an unparsable number throws, and the session
            // list is then left as it was, since the assignment below comes after the loop. Extra
            // fields are ignored, numbers parse with server culture, and the date stays text.
            importMAC5Data.Add(new POSInventoryPOROModule.ImportMAC5FromTextFile_Data { InvoiceNo = fields[0], VendorCode = fields[1], DocumentDateString = fields[2], ShopID = int.Parse(fields[3]), MaterialCode = fields[4],
                Amount = decimal.Parse(fields[5]), PricePerUnit = decimal.Parse(fields[6]), ItemDiscount = decimal.Parse(fields[7]), VATType = int.Parse(fields[8]) });
        }
        // Replaces any earlier upload; the macv and import actions read this key.
        Session["importMac5FromTextFileDataList"] = importMAC5Data;
        // Answers the upload with the parsed rows in the same grid JSON the macv action gives.
        GenJqGrid();
    }

}
