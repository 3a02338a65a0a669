namespace FenlaVexClient.Parameters
{
    /// <summary>
    /// One offer parameter as the shop's JSON carries it: the parameter's id, with its typed value in
    /// GenericParameter.
    /// </summary>
    public class Parameter
    {
        public int id { get; set; }
    }

    public class GenericParameter<T> : Parameter
    {
        public T value { get; set; }
    }
}
