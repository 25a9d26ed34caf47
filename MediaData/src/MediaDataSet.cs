namespace MediaData
{
    /// <summary>
    /// The catalogue, under this library's name: the same tables as Velravan.Media.TestData.
    /// </summary>
    public class MediaDataSet : Velravan.Media.TestData
    {
    }
}
