<%@ WebService Language="C#" CodeBehind="AdminService.asmx.cs" Class="MqWebAPI.AdminService" %>
