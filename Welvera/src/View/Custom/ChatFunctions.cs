using System.Windows.Forms;
using System.Web;
using Welvera.View.Custom.Properties;

namespace Welvera.View.Custom
{
    // https://msdn.microsoft.com/en-us/library/cx9y5cs6(v=vs.110).aspx
    public delegate void DoLikes(int iRow);


}
