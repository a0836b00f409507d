<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="importexportmacdata.aspx.cs" Inherits="Inventory_DataXML_ImportExportMacData" %>
