// Code file of the sample page Default.aspx.
public partial class _Default : System.Web.UI.Page
{
}
