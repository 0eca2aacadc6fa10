namespace Elvavex.Web.EventBus
{
    public class StateChangeEvent<T>
    {
        public string Key { get; set; }
        public T Value { get; set; }
    }
}
