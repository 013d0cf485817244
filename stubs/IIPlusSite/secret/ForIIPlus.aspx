<%-- Stand-in for the site's web service (stubs/IIPlusSite): the interface page. --%>
<%@ Page Language="C#" Inherits="IIPlusSite.ForIIPlus" %>
