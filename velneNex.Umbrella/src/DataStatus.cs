namespace velneNex.Umbrella
{
    /// <summary>
    /// Unchanged shares the default value with None: data whose status is not worked out yet reads
    /// None, and a component never changed reads Unchanged.
    /// </summary>
    public enum DataStatus
    {
        None,
        Unchanged = None,
        Unedited,
        Edited,
        Added,
        Transient,
        New,
        Modified,
        Created,
        Deleted
    }
}
