$CommentWCF$using System.ServiceModel;

namespace $safeprojectname$
{
    /// <summary> The business provider calling the web services of $webServiceImplementationProjectName$. </summary>
    public partial class Provider
    {
    }
}
