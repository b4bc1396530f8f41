using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.TemplateWizard;
using VsWebSite;
using VSLangProj;
using VSLangProj80;

namespace Jalrovel.Reegenerator.Wizards
{
  public abstract class BaseWizard : IWizard
  {
    #region Private Fields

    DTE dte;

    List<string> _references = new List<string>();

    #endregion



    #region Protected Properties

    /// <summary>
    /// Utility method to help add a reference from an existing project to the new project.
    /// This is only valid when the project being added is an Add-Reference-Capable project.
    /// </summary>
    /// <param name="projectUniqueName">Unique name of the existing project</param>
    /// <remarks>
    /// References need to be added after the project has been created in the
    /// <see cref="IWizard.ProjectFinishedGenerating"/> implementation.
    /// </remarks>
    protected void AddReference(string projectUniqueName)
    {
      // An empty name is rejected the same way as null.
      if (string.IsNullOrEmpty(projectUniqueName))
      {
        throw new ArgumentNullException("projectUniqueName");
      }

      // Names are only queued here and applied in ProjectFinishedGenerating. Duplicates are kept,
      // and each one is added again.
      _references.Add(projectUniqueName);
    }

    protected DTE DTE
    {
      get { return dte; }
    }

    #endregion

    #region IWizard Members

    public virtual void BeforeOpeningFile(ProjectItem projectItem)
    {
      //nothing here
    }

    public virtual void ProjectFinishedGenerating(Project project)
    {
      // The solution's projects are looked up once per call, keyed by unique name.
      Dictionary<string, Wrappers.Project> projectsInSolution = Wrappers.Solution.GetSolutionProjects(DTE.Solution);

      foreach (string projectUniqueName in _references)
      {
        // The indexer throws KeyNotFoundException if a queued name is not a project in the
        // solution.
        Wrappers.Project projectAdded = projectsInSolution[projectUniqueName];

        // Web sites are checked first and skip the VSProject2 path. A project that is neither kind
        // gets no reference.
        VSWebSite webSite = project.Object as VSWebSite;
        if (webSite != null)
        {
          webSite.References.AddFromProject(projectAdded.DteObject);
          continue;
        }

        var proj = project.Object as VSProject2;
        if (proj != null)
        {
          proj.References.AddProject(projectAdded.DteObject);
        }
      }
    }

    public virtual void ProjectItemFinishedGenerating(ProjectItem projectItem)
    {
    }

    public virtual void RunFinished()
    {
    }

    public virtual void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
    {
      // Set before OnRunStarted so that overrides can already use the DTE property.
      dte = (DTE)automationObject;

      if (!OnRunStarted(replacementsDictionary))
      {
        // Throwing here is what stops the template run, so a false from OnRunStarted means nothing
        // gets generated.
        throw new ApplicationException("User cancelled");
      }
    }

    /// <summary>
    /// Custom wizards can override this method to add custom behavior when the wizard runs.
    /// The base implementation does nothing and lets the wizard continue.
    /// </summary>
    /// <returns>If false is returned, the wizard will be cancelled</returns>
    public virtual bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
    {
      return true;
    }

    /// <summary>
    /// Custom wizards can override this to determine whether a particular file
    /// should be added to the project.
    /// </summary>
    /// <param name="filePath">Physical path to the file in question</param>
    /// <returns>True if file should be added to the project. False if it should be ignored.</returns>
    public virtual bool ShouldAddProjectItem(string filePath)
    {
      return true;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Utility method to add project details to the WizardRun replacements
    /// dictionary.
    /// </summary>
    /// <param name="projectUniqueName">Project unique name</param>
    /// <param name="projectId">Unique name for project. This is used when
    /// adding the substitution parameters to the replacements dictionary.
    /// </param>
    /// <param name="replacementsDictionary">replacementsDictionary from RunStarted()</param>
    protected void AddProjectToReplacementsDictionary(string projectUniqueName, string projectId, Dictionary<string, string> replacementsDictionary)
    {
      if (string.IsNullOrEmpty(projectUniqueName))
      {
        throw new ArgumentNullException("projectUniqueName");
      }
      if (string.IsNullOrEmpty(projectId))
      {
        throw new ArgumentNullException("projectId");
      }
      if (replacementsDictionary == null)
      {
        throw new ArgumentNullException("replacementsDictionary");
      }

      Wrappers.Project project = Wrappers.Project.FromUniqueName(DTE.Solution, projectUniqueName);

      // Keys are built from projectId, so "Data" gives "$DataProject$", "$DataProjectName$" and so
      // on. Add throws ArgumentException if a key already exists, for example when the same
      // projectId is used twice.
      replacementsDictionary.Add(string.Format("${0}Project$", projectId), project.UniqueName);
      replacementsDictionary.Add(string.Format("${0}ProjectName$", projectId), project.Name);

      string projectPath = Path.GetDirectoryName(project.FullName);
      replacementsDictionary.Add(string.Format("${0}ProjectDirectory$", projectId), projectPath);
      // Relative path of the project folder, worked out against the current solution.
      string relProjPath = Wrappers.Solution.CompressPath(null, projectPath, null, DTE.Solution);
      replacementsDictionary.Add(string.Format("${0}ProjectRelativePath$", projectId), relProjPath);

      // If DefaultNamespace throws, only the namespace key is left out. The keys added above stay
      // in the dictionary.
      try
      {
        replacementsDictionary.Add(string.Format("${0}ProjectNamespace$", projectId), project.DefaultNamespace);
      }
      catch
      {
      }
    }

    protected void DoNotBuildProject(Project project)
    {
      if (project == null)
      {
        throw new ArgumentNullException("project");
      }

      try
      {
        // Every solution configuration is visited, so the project is excluded from build and
        // deploy in all of them.
        foreach (SolutionConfiguration sc in project.DTE.Solution.SolutionBuild.SolutionConfigurations)
        {
          foreach (SolutionContext sctx in sc.SolutionContexts)
          {
            // Contexts are matched by the project's unique name.
            if (sctx.ProjectName != project.UniqueName)
            {
              continue;
            }
            sctx.ShouldBuild = false;
            sctx.ShouldDeploy = false;
          }
        }
      }
      catch (Exception ex)
      {
        // A failure is shown to the user and not rethrown. Contexts changed before the failure
        // stay changed.
        MessageBox.Show(ex.Message);
      }
    }

    #endregion
  }
}
