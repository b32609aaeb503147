/*
 * Declares CUploader as a public class with no fields or methods.
 */
using System.Windows.Forms;
using log4net;
namespace Welvera {
    public class CUploader {
    }
}
