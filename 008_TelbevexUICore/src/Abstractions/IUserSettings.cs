/*
 * User setting for whether last-edit information is shown on data rows.
 */
namespace Telbevex.UI.Core.Abstractions
{
    public interface IUserSettings
    {
        bool ShowLastEditInfo { get; set; }
    }
}
