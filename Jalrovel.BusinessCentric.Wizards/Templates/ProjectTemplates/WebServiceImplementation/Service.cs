$CommentWCF$using System.ServiceModel;

namespace $safeprojectname$
{
    /// <summary> The web services over the business layer of $businessProjectName$. </summary>
    public partial class Service
    {
    }
}
