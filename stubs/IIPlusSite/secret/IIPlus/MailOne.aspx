<%-- Stand-in for the site's web service (stubs/IIPlusSite): the page of one mail. --%>
<%@ Page Language="C#" Inherits="IIPlusSite.MailOne" %>
