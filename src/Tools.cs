/*
 * Two enums: the tool choices and the selection states that stateSelect setters act on.
 */
namespace NetPalp
{
    public enum Tools
    {
        Select,
        Line,
        Bus
    }

    public enum SymbolSelectState
    {
        Normal,
        Selecting,
        Selected
    }
}
