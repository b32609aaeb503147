namespace MSDN.Html.Editor
{
    // https://msdn.microsoft.com/en-us/library/ms228393(v=vs.110).aspx
    // https://msdn.microsoft.com/en-us/library/w369ad3w.aspx
    public delegate void HtmlExceptionEventHandler(object sender, HtmlExceptionEventArgs e);
}
