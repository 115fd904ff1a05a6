<%@ Page Language="C#" CodeFile="Default.aspx.cs" Inherits="_Default" %>
<%@ Register Assembly="WebConnectionWebControls" Namespace="Westwind.WebConnection.WebControls" TagPrefix="ww" %>
<html>
<body>
  <form id="form1" runat="server">
    <ww:wwWebLabel runat="server" id="lblMessage" Text="Hello from Web Connection" />
  </form>
</body>
</html>
