<%@ WebService Language="C#" CodeBehind="~/App_Code/ETS.cs" Class="ETSWebService" %>
