namespace com.galnotia.sw.model.core.data
{
    /// <summary>
    /// How the back end reads an Expression's text.
    /// </summary>
    public enum ExpressionType
    {
        SQL,
        LINQ
    }
}
