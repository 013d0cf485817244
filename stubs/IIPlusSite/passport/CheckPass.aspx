<%-- Stand-in for the passport service (stubs/IIPlusSite) that CLSIfaceURS.Func_CheckPass asks. --%>
<%@ Page Language="C#" Inherits="IIPlusSite.CheckPass" %>
