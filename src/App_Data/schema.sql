CREATE DATABASE IF NOT EXISTS pos;
USE pos;

-- BatchType: 0 data in MAC5 format, 1 franchise transfer, 2 franchise request (ExportToMAC5DataType)
CREATE TABLE IF NOT EXISTS documentbatch (
  DocumentBatchID INT NOT NULL,
  DocumentShopID INT NOT NULL,
  BatchType INT NOT NULL,
  BatchNumber VARCHAR(50) NOT NULL,
  BatchDate DATETIME NOT NULL,
  BatchNote VARCHAR(255) NOT NULL DEFAULT '',
  PRIMARY KEY (DocumentBatchID, DocumentShopID)
);

-- DRO: direct receive documents imported from MAC5
CREATE TABLE IF NOT EXISTS drodocument (
  DocumentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  InvoiceNo VARCHAR(50) NOT NULL,
  VendorCode VARCHAR(50) NOT NULL,
  DocumentDate DATE NOT NULL,
  ShopID INT NOT NULL,
  InputBy INT NOT NULL
);

CREATE TABLE IF NOT EXISTS drodocumentdetail (
  DocumentID INT NOT NULL,
  MaterialCode VARCHAR(50) NOT NULL,
  Amount DECIMAL(18,4) NOT NULL,
  PricePerUnit DECIMAL(18,4) NOT NULL,
  ItemDiscount DECIMAL(18,4) NOT NULL,
  VATType INT NOT NULL
);
