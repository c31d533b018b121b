<%@ WebService Language="C#" CodeBehind="IssueService.asmx.cs" Class="MqWebAPI.IssueService" %>
