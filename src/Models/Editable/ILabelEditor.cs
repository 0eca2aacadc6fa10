namespace Elvavex.Web.Models.Editable
{
    /// <summary>
    /// Editor for label text whose output can be formatted with extra parameters.
    /// </summary>
    public interface ILabelEditor
    {
        // used to format reult for macros (components.yml|datetimes:XXXX|labels:XXX). this parameters extend standard parameters
        object FormatingParameters { get; set; }
    }
}
