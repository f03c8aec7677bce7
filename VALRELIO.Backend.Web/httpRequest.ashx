<%@ WebHandler Language="C#" Class="VALRELIO.Backend.Web.HttpRequestHandler" %>
