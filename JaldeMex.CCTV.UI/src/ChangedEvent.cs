/*
 * Kinds of change a list control can report, plus handler signatures for notifying listeners about
 * changes to items, columns, focus or selection.
 */
namespace JaldeMex.CCTV.UI
{
    public enum ChangedTypes
    {
        /// <summary>
        /// GeneralInvalidate is the first member, so it is the default value.
        /// </summary>
        GeneralInvalidate,
        SubItemChanged,
        SubItemCollectionChanged,
        ItemChanged,
        ItemCollectionChanged,
        ColumnChanged,
        ColumnCollectionChanged,
        FocusedChanged,
        SelectionChanged,
        ColumnStateChanged,   // hot/pressed
    }

    public delegate void ChangedEventHandler(object source, ChangedEventArgs e);

    public delegate void ChangedItemHandler(object source, ChangedItemArgs args);
}
