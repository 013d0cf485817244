<%-- Stand-in for the site's web service (stubs/IIPlusSite): the mail list page. --%>
<%@ Page Language="C#" Inherits="IIPlusSite.MailList" %>
