<%@ Application Inherits="Belribex.WebNet.Servis.MvcApplication" Language="C#" %>
