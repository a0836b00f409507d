/*
 * Searches document batches and imports DRO documents in MySQL through the connection given to the
 * constructor. Every statement is built by the private Command helper, which binds its values
 * positionally to @p0, @p1 and so on. The import groups incoming rows by vendor code and invoice
 * number, so each invoice gets one header row in drodocument plus one drodocumentdetail row per
 * input row, and the whole import is either committed or rolled back together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryPOROModule
{
    public enum ExportToMAC5DataType { DATA_IN_MAC5_FORMAT, FRANCHISE_TRANSFER, FRANCHISE_REQUEST }

    public class SearchDocumentBatchResult_Data
    {
        public int DocumentBatchID { get; set; }
        public int DocumentShopID { get; set; }
        public string BatchNumber { get; set; }
        public DateTime BatchDate { get; set; }
        public string BatchNote { get; set; }
    }

    /// <summary>
    /// DocumentDateString must match dd/MM/yyyy exactly, because the import parses it with that
    /// pattern; rows sharing VendorCode and InvoiceNo end up in one document.
    /// </summary>
    public class ImportMAC5FromTextFile_Data
    {
        public string InvoiceNo { get; set; }
        public string VendorCode { get; set; }
        public string DocumentDateString { get; set; }
        public int ShopID { get; set; }
        public string MaterialCode { get; set; }
        public decimal Amount { get; set; }
        public decimal PricePerUnit { get; set; }
        public decimal ItemDiscount { get; set; }
        public int VATType { get; set; }
    }

    public class POSInventoryPOROModule
    {
        MySqlConnection conn;
        int staffId;

        /// <summary>
        /// Only the connection and staff id are kept; the staff id is written as InputBy on every
        /// document the import creates.
        /// </summary>
        public POSInventoryPOROModule(CDBUtil dbUtil, MySqlConnection conn, int staffId, int defaultInv, int langId)
        {
            this.conn = conn;
            this.staffId = staffId;
        }

        // The batches of one type whose batch date lies from dateFrom to dateTo, both days included.
        public List<SearchDocumentBatchResult_Data> ImportExportDataFromMAC5_SearchDocumentBatchDetail(ExportToMAC5DataType type, DateTime dateFrom, DateTime dateTo, ref string resultText)
        {
            List<SearchDocumentBatchResult_Data> batches = new List<SearchDocumentBatchResult_Data>();
            // The upper bound is midnight after dateTo, so a dateTo of 5 March at 14:30 still
            // matches every batch dated any time on 5 March.
            MySqlCommand cmd = Command("SELECT DocumentBatchID, DocumentShopID, BatchNumber, BatchDate, BatchNote FROM documentbatch " +
                "WHERE BatchType = @p0 AND BatchDate >= @p1 AND BatchDate < @p2 ORDER BY BatchDate, DocumentBatchID", null,
                (int)type, dateFrom.Date, dateTo.Date.AddDays(1));
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    batches.Add(new SearchDocumentBatchResult_Data { DocumentBatchID = reader.GetInt32(0), DocumentShopID = reader.GetInt32(1),
                        BatchNumber = reader.GetString(2), BatchDate = reader.GetDateTime(3), BatchNote = reader.GetString(4) });
                }
            }
            return batches;
        }

        // Writes the rows as DRO documents, one for each invoice, in one transaction.
        public bool ImportExportDataFromMAC5_ImportDRODocumentFromMAC5ToDatabase(List<ImportMAC5FromTextFile_Data> data, ref string resultText)
        {
            MySqlTransaction trans = conn.BeginTransaction();
            try
            {
                // Maps each vendor-and-invoice key to its inserted header id, so later rows of the
                // same invoice reuse that header instead of inserting another.
                Dictionary<string, long> documentIds = new Dictionary<string, long>();
                foreach (ImportMAC5FromTextFile_Data row in data)
                {
                    // The tab separator keeps vendor "AB" with invoice "1" distinct from vendor
                    // "A" with invoice "B1".
                    string invoice = row.VendorCode + "\t" + row.InvoiceNo;
                    long documentId;
                    if (!documentIds.TryGetValue(invoice, out documentId))
                    {
                        // A date not in dd/MM/yyyy form throws here, which sends control to the
                        // rollback below.
                        MySqlCommand doc = Command("INSERT INTO drodocument (InvoiceNo, VendorCode, DocumentDate, ShopID, InputBy) VALUES (@p0, @p1, @p2, @p3, @p4)", trans,
                            row.InvoiceNo, row.VendorCode, DateTime.ParseExact(row.DocumentDateString, "dd/MM/yyyy", CultureInfo.InvariantCulture), row.ShopID, staffId);
                        doc.ExecuteNonQuery();
                        documentId = documentIds[invoice] = doc.LastInsertedId;
                    }
                    Command("INSERT INTO drodocumentdetail (DocumentID, MaterialCode, Amount, PricePerUnit, ItemDiscount, VATType) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", trans,
                        documentId, row.MaterialCode, row.Amount, row.PricePerUnit, row.ItemDiscount, row.VATType).ExecuteNonQuery();
                }
                trans.Commit();
                // Counts distinct invoices, not rows: five rows over two invoices report "2
                // documents imported", and an empty list commits nothing and reports 0.
                resultText = documentIds.Count + " documents imported";
                return true;
            }
            catch (Exception ex)
            {
                // Any failing row undoes every insert made so far in this import.
                trans.Rollback();
                resultText = ex.Message;
                return false;
            }
        }

        MySqlCommand Command(string sql, MySqlTransaction trans, params object[] values)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn, trans);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }
    }
}
