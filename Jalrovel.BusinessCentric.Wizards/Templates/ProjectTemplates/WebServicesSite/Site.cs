$CommentWCF$using System.ServiceModel;

namespace $safeprojectname$
{
    /// <summary> The site hosting the web services of $webServiceImplementationProjectName$. </summary>
    public partial class Site
    {
    }
}
