namespace LorsaLio.Droid
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
    }
}
