namespace $rootnamespace$
{
    public partial class $fileinputname$
    {
    }
}
