namespace Welvera.Models
{
    /// <summary>
    /// Marks the program's data models (settings, accounts, attachments, rules).
    /// </summary>
    public interface IBaseModel
    {
    }
}
