<%@ Application Codebehind="Global.asax.cs" Inherits="SoldeVex.ERP.Service.WCF.Global" Language="C#" %>
