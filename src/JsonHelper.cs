using Newtonsoft.Json;

public static class JsonHelper
{
    /// <summary>
    /// The answer of a table API or sheet: whether it worked, the rows and the table's hash.
    /// </summary>
    public class Response<T>
    {
        public bool result;
        public T[] data;
        public string updateHash;
    }

    public static Response<T> Parse<T>(string text)
    {
        return JsonConvert.DeserializeObject<Response<T>>(text);
    }
}
