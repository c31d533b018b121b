<%@ WebService Language="C#" CodeBehind="UserService.asmx.cs" Class="MqWebAPI.UserService" %>
