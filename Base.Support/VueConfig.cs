/*
 * Holds one settable base URL string for the front-end configuration.
 */
namespace Base.Support
{
    public class VueConfig
    {
        public string BaseUrl { get; set; }
    }
}
