namespace Elvavex.Web.Components
{
    /// <summary>
    /// A value change of an editor control; a handler may replace Value or set Cancel to veto the
    /// change.
    /// </summary>
    public class ValueChangeEventArgs<T>
    {
        public object Sender { get; set; }

        public T Value { get; set; }

        public bool Cancel { get; set; }
    }
}
