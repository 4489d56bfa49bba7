<%@ Application Inherits="Go.Wallet.Api.WebApiApplication" Language="C#" %>
