$CommentWCF$using System.ServiceModel;

namespace $safeprojectname$
{
    /// <summary> The business entities, rendered from the XML schemas by the renderers of $generatorProjectName$. </summary>
    public partial class Entities
    {
    }
}
