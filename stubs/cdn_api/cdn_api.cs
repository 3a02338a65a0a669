// Stand-in for the ERP's API assembly (cdn_api): the types and functions the code calls.
namespace cdn_api
{
    public static class cdn_api
    {
    }
}
