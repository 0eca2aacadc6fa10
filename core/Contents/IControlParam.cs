namespace Elvavex.Contents
{
    /// <summary>
    /// The parameter object of a field editor.
    /// </summary>
    public interface IControlParam
    {
    }
}
