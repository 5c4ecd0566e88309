namespace EyeshotTools.Model
{
    /// <summary>
    /// Values are explicit, so reordering members keeps each member's number.
    /// </summary>
    public enum ProjectItemType
    {
        OneShotChanges = 0,
        MethodChanges = 1,
        ParametersChanges = 2,
        CommentOnly = 3,
        ReplacedItem = 4,
        DeletedItem = 5,
    }
}
