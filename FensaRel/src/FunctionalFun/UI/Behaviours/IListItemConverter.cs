/*
 * Two-way conversion between master list items and target list items.
 */
namespace FunctionalFun.UI.Behaviours
{
    public interface IListItemConverter
    {
        object Convert(object masterListItem);
        object ConvertBack(object targetListItem);
    }
}
