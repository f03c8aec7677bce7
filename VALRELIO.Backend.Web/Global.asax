<%@ Application Language="C#" Inherits="VALRELIO.Backend.Web.Global" %>
