$CommentWCF$using System.ServiceModel;

namespace $safeprojectname$
{
    /// <summary> The user interface site over the business layer of $businessProjectName$. </summary>
    public partial class Site
    {
    }
}
