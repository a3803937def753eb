namespace Origin.Client;

/// <summary>A page of items, as returned by the list calls.</summary>
public class PaginatedResponse<T>
{
    public List<T> Items { get; set; } = new();
    public long Total { get; set; }
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public bool HasMore { get; set; }
}

/// <summary>A response whose payload is wrapped in a Data member.</summary>
public class ResponseEnvelope<T>
{
    public T? Data { get; set; }
}
