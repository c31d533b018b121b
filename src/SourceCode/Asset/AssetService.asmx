<%@ WebService Language="C#" CodeBehind="AssetService.asmx.cs" Class="MqWebAPI.AssetService" %>
