/*
 * Backs the dialog that attaches renderers to one or more project items. It reads each item's
 * existing attachment directives and reduces them to one trigger, one storage type, one enabled
 * flag and one renderer list shared by all items. On construction it builds the solution's
 * renderer projects, and DetermineSettings sets each setting to -1 or Undefined wherever the items
 * disagree. GetRenderers keeps only the leading renderers that every item lists alike, and reports
 * through AttachedRenderersMatching whether anything was dropped. Save resolves each undecided
 * setting per item from that item's original directives or its capabilities, calls the directives
 * manager, and then clears the cached loader data so the next read reloads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalrovel.Reegenerator.DynamicCode;
using Jalrovel.Reegenerator.Generators;
using Jalrovel.Reegenerator.Wrappers;
using System.Reflection;
using Jalrovel.Reegenerator.Generators.Renderer;
using System.Diagnostics;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// In all three choice models, -1 (or Undefined for storage) means: keep the item's stored
    /// setting, or use a default for an item with none.
    /// </summary>
    internal class AttachRenderersModel : ChooseRenderersModel
    {
        /// <summary>
        /// Pairs a project item with its directives manager and the directives it held when first
        /// read. OriginalAttachInfo is null for an item with no attachment, and Save then falls
        /// back to defaults for that item.
        /// </summary>
        private class LoadersInfo
        {
            internal ProjectItem ProjectItem;
            internal DirectivesManager Loader;
            internal RgenAttachInfo OriginalAttachInfo;
        }

        private readonly EnvDTE.DTE dte;
        private readonly IList<ProjectItem> projectItems;
        private readonly TreeViewBuiltInRenderers treeViewBuiltInRenderers;
        private readonly TreeViewAssemblies treeViewAssembliesRenderers;
        private IList<LoadersInfo> loaderInfos;
        /// <summary>
        /// Filled once by LoadProjects, and stays null while the DTE has no solution.
        /// </summary>
        private IList<TreeViewProject> projects;

        /// <summary>
        /// Each storage type maps to a short caption (Item1) and a longer description (Item2).
        /// </summary>
        private static readonly Dictionary<DirectivesManager.EDirectivesStorageType, Tuple<string, string>> directivesStorageTypeModel = new Dictionary<DirectivesManager.EDirectivesStorageType, Tuple<string, string>>
        {
            {DirectivesManager.EDirectivesStorageType.Undefined, Tuple.Create<string, string>("Let Reegenerator decide", "Will try to keep the storage as it is\r\nFor new attachements will use 'In the project file' if possible and 'In RgenAttachedRenderers.xml solution file' otherwise")},
            {DirectivesManager.EDirectivesStorageType.ProjectFile, Tuple.Create<string, string>("In the project file", "The attached renderer information is stored in the project, associated with the project item:\r\n    - less visible\r\n    - less prone to accidental changes\r\n    - harder to make manual updates\r\n    - can be used only for projects that can run custom tools (e.g. yes for a class library, no for a database project)")},
            {DirectivesManager.EDirectivesStorageType.SolutionAdditionalFile, Tuple.Create<string, string>("In RgenAttachedRenderers.xml solution file", "The attached renderer information is stored in a file named AttachedRenderers.xml located in the solution's root folder:\r\n    - more visible\r\n    - more prone to accidental changes\r\n    - easier to make manual updates/replace all accross solution\r\n    - covers a wider set of project types (e.g.: database projects)")},
        };

        public Dictionary<DirectivesManager.EDirectivesStorageType, Tuple<string, string>> DirectivesStorageTypeModel
        {
            get
            {
                // ProjectFile is offered only when every selected item can keep directives in its
                // project file. With no items, All returns true, so the option stays.
                return directivesStorageTypeModel
                    .Where(pair =>
                                pair.Key != DirectivesManager.EDirectivesStorageType.ProjectFile
                                || ProjectItems.All(pi => pi.InProjectFileCapable)
                    )
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
            }
        }


        private DirectivesManager.EDirectivesStorageType storageType = DirectivesManager.EDirectivesStorageType.Undefined;

        public DirectivesManager.EDirectivesStorageType StorageType
        {
            get
            {
                return storageType;
            }
            set
            {
                storageType = value;
                OnPropertyChanged("StorageType");
            }
        }


        /// <summary>
        /// Save casts the selected key directly to ExecutionTrigger, so each key other than -1 must
        /// equal the enum value of the trigger its caption describes.
        /// </summary>
        private static readonly Dictionary<int, Tuple<string, string>> executionTriggerModel = new Dictionary<int, Tuple<string, string>>
        {
            {-1, Tuple.Create<string, string>(
                "Let Reegenerator decide",
                "Reegenerator will keep the storage as it is for project items already attached to renderers.\r\nFor new attachements it will use 'Visual Studio custom tool' if possible and 'File save' otherwise")
            },
            {0, Tuple.Create<string, string>(
                "Visual Studio custom tool",
                "Generation gets triggered via the Visual Studio custom tool mechanism (e.g. like edmx files):\r\n    - file save\r\n    - change of project root namespace\r\n    - file move in a different location\r\n    - right-click and choose 'Run Custom Tool'\r\n    - edit the file and switch to a different window without saving the changes\r\nNotes:\r\n    - this is the classic mechanism generally used by Microsoft for code generation (e.g.: .edmx or .resx)\r\n    - even if the first renderer is disabled, the generated designer file will still be checked out and saved albeit whithout any changes\r\n    - the rendering process will always be executed within the main Visual Studio thread even if triggered from another thread")
            },
            {1, Tuple.Create<string, string>(
                "File save",
                "Generation gets triggered when the file is saved via the editor")
            },
            {2, Tuple.Create<string, string>(
                "Build",
                "Generation gets triggered when the containing project's build starts.\r\nNote that this applies to builds within Visual Studio and not outside it (e.g. command line msbuild)")
            },
            {3, Tuple.Create<string, string>("Manual", "Generation is triggered manually only (via the Reegenerator\\Run menu or the Reegenerator Manager form")},
        };

        public Dictionary<int, Tuple<string, string>> ExecutionTriggerModel
        {
            get
            {
                // Key 0, the custom tool trigger, is hidden unless every item is project-file
                // capable, the same rule DirectivesStorageTypeModel applies to ProjectFile.
                var canDoCustomTool = ProjectItems.All(pi => pi.InProjectFileCapable);
                return executionTriggerModel
                    .Where(pair => canDoCustomTool || pair.Key != 0)
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
            }
        }

        /// <summary>
        /// -1 keeps each item's stored trigger. For an item with none, Save picks the custom tool
        /// or file save.
        /// </summary>
        private int executionTrigger = -1;

        public int ExecutionTrigger
        {
            get
            {
                return executionTrigger;
            }
            set
            {
                executionTrigger = value;
                OnPropertyChanged("ExecutionTrigger");
            }
        }

        /// <summary>
        /// -1 keeps each item's stored flag, 0 forces disabled and 1 forces enabled.
        /// </summary>
        private static readonly Dictionary<int, Tuple<string, string>> isEnabledModel = new Dictionary<int, Tuple<string, string>>
        {
            {-1, Tuple.Create<string, string>("Let Reegenerator decide", "Reegenerator will keep the enabled status as it is for project items already attached to renderers.\r\nFor new attachements 'Yes' will be used, meaning that the code generation process will be performed.")},
            {0, Tuple.Create<string, string>("No", "Generation is disabled.\r\nNote that when 'Visual Studio custom tool' trigger is used, the first generated file will still be checked out and rewritten\r\nwith the same information due to the inner workings of Visual Studio")},
            {1, Tuple.Create<string, string>("Yes", "The generation process is enabled.")},
        };

        public Dictionary<int, Tuple<string, string>> IsEnabledModel
        {
            get
            {
                return isEnabledModel;
            }
        }

        private int isEnabled = -1;

        public int IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Starts true, and GetRenderers sets it each time it runs.
        /// </summary>
        private bool attachedRenderersMatching = true;

        public bool AttachedRenderersMatching
        {
            get
            {
                return attachedRenderersMatching;
            }
            set
            {
                attachedRenderersMatching = value;
                OnPropertyChanged("AttachedRenderersMatching");
            }
        }


        /// <summary>
        /// projectItems is assigned first because LoaderInfos, the choice-model filters and
        /// DetermineSettings all read it. A null list becomes empty, which leaves every setting at
        /// -1 or Undefined.
        /// </summary>
        public AttachRenderersModel(EnvDTE.DTE dte, IList<ProjectItem> projectItems)
        {
            this.dte = dte;
            this.projectItems = projectItems ?? new List<ProjectItem>();
            LoadProjects();
            treeViewBuiltInRenderers = new TreeViewBuiltInRenderers();
            treeViewAssembliesRenderers = new TreeViewAssemblies(this);
            
            DetermineSettings();
        }

        /// <summary>
        /// The first attached item seeds each value, and any later attached item that differs
        /// resets that setting to -1 or Undefined. Items without directives are skipped. For
        /// example, stored triggers Save, Save, Build give -1, while Save, Save gives Save.
        /// </summary>
        private void DetermineSettings()
        {
            ExecutionTrigger? existingExecutionTrigger = null;
            DirectivesManager.EDirectivesStorageType existingStorageType = DirectivesManager.EDirectivesStorageType.Undefined;
            var existingIsEnabled = -1;
            var matchIndex = 0;
            for (var i = 0; i < this.projectItems.Count; i++)
            {
                var projectItem = this.projectItems[i];
                // Casting to object makes == compare references, so an item is found only through
                // the very instance stored in the cache.
                var loaderInfo = LoaderInfos.FirstOrDefault(li => (object)li.ProjectItem == (object)projectItem);
                if (loaderInfo != null && loaderInfo.OriginalAttachInfo != null)
                {
                    if (matchIndex == 0)
                    {
                        existingExecutionTrigger = loaderInfo.OriginalAttachInfo.ExecutionTrigger;
                        existingStorageType = loaderInfo.Loader.LoaderType;
                        existingIsEnabled = loaderInfo.OriginalAttachInfo.IsEnabled ? 1 : 0;
                    }
                    else
                    {
                        if (existingExecutionTrigger != loaderInfo.OriginalAttachInfo.ExecutionTrigger)
                        {
                            existingExecutionTrigger = null;
                        }
                        if (existingStorageType != loaderInfo.Loader.LoaderType)
                        {
                            existingStorageType = DirectivesManager.EDirectivesStorageType.Undefined;
                        }
                        if (existingIsEnabled != (loaderInfo.OriginalAttachInfo.IsEnabled ? 1 : 0))
                        {
                            existingIsEnabled = -1;
                        }
                    }
                    matchIndex++;
                }
            }
            // A stored trigger that the filtered model no longer offers, such as the custom tool
            // when some item is not project-file capable, falls back to -1 so that the selection
            // exists in the model.
            if(existingExecutionTrigger != null && !ExecutionTriggerModel.ContainsKey((int)existingExecutionTrigger.Value))
            {
                existingExecutionTrigger = null;
            }
            ExecutionTrigger = existingExecutionTrigger == null ? -1 : (int)existingExecutionTrigger.Value;

            // Storage gets the same treatment: a stored ProjectFile is dropped to Undefined when
            // the model hides that option.
            if (existingStorageType != DirectivesManager.EDirectivesStorageType.Undefined && !DirectivesStorageTypeModel.ContainsKey(existingStorageType))
            {
                existingStorageType = DirectivesManager.EDirectivesStorageType.Undefined;
            }
            StorageType = existingStorageType;

            IsEnabled = existingIsEnabled;
        }

        public override IList<ProjectItem> ProjectItems
        {
            get
            {
                return projectItems;
            }
        }

        /// <summary>
        /// With a single item, paths resolve against that item. With several items, the solution
        /// directory is the base.
        /// </summary>
        internal string ExpandPath(string relativePath)
        {
            if (ProjectItems.Count == 1)
            {
                return ProjectItems[0].ExpandPath(relativePath);
            }
            return Wrappers.Solution.ExpandPath(Wrappers.Solution.SolutionDir(dte.Solution), relativePath, null, dte.Solution);
        }

        /// <summary>
        /// This is the inverse of ExpandPath, using the same single-item or solution base.
        /// </summary>
        internal string CompressPath(string fullPath)
        {
            if (ProjectItems.Count == 1)
            {
                return ProjectItems[0].CompressPath(fullPath);
            }
            // Each item expands a stored path against its own folder, so a path relative to the solution is anchored there.
            var path = Wrappers.Solution.CompressPath(Wrappers.Solution.SolutionDir(dte.Solution), fullPath, null, dte.Solution);
            // Results starting with $( and rooted paths are kept as they are. For example, a
            // relative Lib\R.dll becomes $(SolutionDir)\Lib\R.dll.
            return path.StartsWith("$(") || System.IO.Path.IsPathRooted(path) ? path : @"$(SolutionDir)\" + path;
        }

        /// <summary>
        /// Project sources use the type list of the project node already built by LoadProjects.
        /// Assembly sources are scanned by a RendererTypesLoader created in a separate AppDomain. A
        /// source of any other kind leaves the list null and ends in the "cannot be found"
        /// ArgumentException.
        /// </summary>
        public override RendererTypesLoader.RenderTypeInfo GetTypeInfo(RgenAttachedRenderer renderer)
        {
            if (renderer == null || string.IsNullOrEmpty(renderer.ClassName))
            {
                throw new ArgumentException("Renderer not defined");
            }

            var assemblyPath = (string)null;
            RendererTypesLoader.RenderTypeInfo[] known = null;

            switch (renderer.ItemElementName)
            {
                case ItemChoiceType.ProjectName:
                case ItemChoiceType.ProjectPath:
                    TreeViewProject treeViewProject = null;
                    if (renderer.ItemElementName == ItemChoiceType.ProjectPath)
                    {
                        var projectPath = ExpandPath(renderer.Item);
                        // ProjectPath stores a path that is expanded and compared to FullName.
                        // ProjectName stores a UniqueName, or a path as the runtime accepts it. Both comparisons ignore case.
                        treeViewProject = Projects.FirstOrDefault(p => p.Inner.FullName.EqualsCI(projectPath));
                    }
                    else
                    {
                        // The stored unique name is resolved to a project so that its FullName can
                        // be compared with the loaded project nodes.
                        var projectFullName = Wrappers.Project.FromUniqueName(dte.Solution, renderer.Item).FullName;
                        treeViewProject = Projects.FirstOrDefault(p => p.Inner.FullName.EqualsCI(projectFullName));
                    }
                    if (treeViewProject == null)
                    {
                        throw new ArgumentException("Renderers library project cannot be found");
                    }
                    // A project whose build threw during LoadProjects carries that message, which
                    // is raised here instead of searching its types.
                    if (!string.IsNullOrEmpty(treeViewProject.BuildError))
                    {
                        throw new ArgumentException(treeViewProject.BuildError);
                    }
                    known = treeViewProject.TypeInfos;
                    break;
                case ItemChoiceType.AssemblyPath:
                    assemblyPath = ExpandPath(renderer.Item);
                    break;
                case ItemChoiceType.AssemblyName:
                    // The assembly name is resolved only to get its file location. Its types are
                    // still read through the separate domain below.
                    assemblyPath = Assembly.Load(renderer.Item).Location;
                    break;
            }
            if (!string.IsNullOrEmpty(assemblyPath))
            {
                // Both wrappers are disposed as soon as the type list is read.
                using (var appDomainWrapper = new AppDomainWrapper())
                {
                    using (var typesLoader = appDomainWrapper.CreateInstanceAndUnwrap<RendererTypesLoader>())
                    {

                        known = typesLoader.GetRenderTypes(assemblyPath);
                    }
                }
            }

            RendererTypesLoader.RenderTypeInfo fromAssembly = null;
            if (known != null)
            {
                // The class is matched by exact, case-sensitive full type name.
                fromAssembly = known.FirstOrDefault(t => t.FullName == renderer.ClassName);
            }
            if (fromAssembly == null)
            {
                throw new ArgumentException("Renderer class cannot be found");
            }

            return fromAssembly;
        }


        /// <summary>
        /// Reads each item's directives manager and current directives once and caches them. Save
        /// sets the field back to null, so the next access reads the directives just written.
        /// </summary>
        private IList<LoadersInfo> LoaderInfos
        {
            get
            {
                if (loaderInfos == null)
                {
                    loaderInfos = ProjectItems.Select(
                        pi => new LoadersInfo
                        {
                            Loader = pi.DirectivesManager,
                            ProjectItem = pi,
                            OriginalAttachInfo = pi.DirectivesManager.Directives,
                        }
                    )
                    .ToList();
                }
                return loaderInfos;
            }
        }

        /// <summary>
        /// Walks renderer positions in step across all items and keeps a position only while every
        /// item has a renderer there with the same class, source item and source kind. The walk
        /// stops at the first position that fails. For example, with A holding [R1, R2] and B
        /// holding [R1]: index 0 yields R1, index 1 finds B empty, so the result is [R1] and
        /// matching is false. A single item yields all of its renderers with matching true.
        /// </summary>
        protected override IEnumerable<ChooseRendererModel.ConstructorInfo> GetRenderers()
        {
            var matching = true;
            var attachedInfos = new List<ChooseRendererModel.ConstructorInfo>();

            var renderIndex = 0;

            RgenAttachedRenderer common;
            do
            {
                common = null;

                for (var li = 0; li < LoaderInfos.Count; li++)
                {
                    var loaderInfo = LoaderInfos[li];

                    var renderer = (RgenAttachedRenderer)null;

                    // An item whose directives are missing or shorter than renderIndex falls
                    // through with renderer null.
                    if (loaderInfo != null
                        && loaderInfo.OriginalAttachInfo != null
                        && loaderInfo.OriginalAttachInfo.AttachedRenderers != null
                        && renderIndex < loaderInfo.OriginalAttachInfo.AttachedRenderers.Count
                    )
                    {
                        renderer = loaderInfo.OriginalAttachInfo.AttachedRenderers[renderIndex];

                        if (renderer != null)
                        {
                            // The first item seeds the candidate with a clone, which the later
                            // items then narrow.
                            if (li == 0)
                            {
                                common = RgenAttachedRenderer.Clone(renderer);
                                continue;
                            }
                            else if (common == null)
                            {
                                // The first item has nothing at this index but a later item does,
                                // so the lists differ and the walk ends.
                                matching = false;
                                break;
                            }
                            else if (renderer.ClassName == common.ClassName
                                && renderer.Item == common.Item
                                && renderer.ItemElementName == common.ItemElementName
                            )
                            {
                                // Differing extensions leave the shared extension null. Properties
                                // are narrowed with Intersect, which keeps only those equal under
                                // the property type's equality and drops duplicates.
                                if (renderer.Extension != common.Extension)
                                {
                                    common.Extension = null;
                                }
                                common.Properties =
                                    (common.Properties ?? new List<RgenAttachedRendererProperty>())
                                    .Intersect(renderer.Properties ?? new List<RgenAttachedRendererProperty>())
                                    .ToList();
                                continue;
                            }
                        }
                    }

                    // This is reached when this item lacks a renderer here or holds a different
                    // one while a candidate exists. The shared list ends here and the items are
                    // marked as not matching.
                    if (common != null)
                    {
                        matching = false;
                        common = null;
                        break;
                    }
                }
                if (common != null)
                {
                    // TypeInfo is left null here.
                    attachedInfos.Add(new ChooseRendererModel.ConstructorInfo { Renderer = common, TypeInfo = null });
                }

                renderIndex++;
            } while (common != null);

            AttachedRenderersMatching = matching;

            return attachedInfos;
        }

        /// <summary>
        /// Calls LoadProjects on every read. Projects are built only on the first call made while a
        /// solution is open.
        /// </summary>
        public IList<TreeViewProject> Projects
        {
            get
            {
                LoadProjects();
                return projects;
            }
        }

        /// <summary>
        /// Roots in display order: each solution project, then the built-in renderers node, then
        /// the assemblies node.
        /// </summary>
        public IEnumerable<object> RootItems
        {
            get
            {
                foreach (var project in Projects)
                {
                    yield return project;
                }
                yield return treeViewBuiltInRenderers;
                yield return treeViewAssembliesRenderers;
            }
        }



        /// <summary>
        /// Builds every Reegenerator project the solution reports and wraps each one in a
        /// TreeViewProject with its output assembly path. A build that throws keeps its message as
        /// the node's error, with a null path, and the remaining projects are still loaded.
        /// </summary>
        private void LoadProjects()
        {
            if (projects == null
                && dte.Solution != null
            )
            {
                projects = Solution.GetSolutionReegeneratorProjects(dte.Solution)
                    .Select(pair =>
                    {
                        string error = null;
                        string assemblyPath = null;
                        try
                        {
                            assemblyPath = pair.Value.Build();
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                        }
                        return new TreeViewProject(this, pair.Value, assemblyPath, error);
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Items are saved in turn, so an exception stops the remaining items. The finally block
        /// clears the loader cache either way.
        /// </summary>
        internal void Save()
        {
            try
            {
                foreach (var projectItem in ProjectItems)
                {
                    Save(projectItem);
                }
            }
            finally
            {
                loaderInfos = null;
            }
        }

        /// <summary>
        /// Items that are null or not found in the cache are ignored. Each item gets the same
        /// renderer list; only the undecided settings are resolved per item.
        /// </summary>
        internal void Save(ProjectItem projectItem)
        {
            if (projectItem == null)
            {
                return;
            }
            var loaderInfo = LoaderInfos.FirstOrDefault(li => (object)li.ProjectItem == (object)projectItem);
            var loader = loaderInfo == null ? null : loaderInfo.Loader;
            if (loader == null)
            {
                return;
            }

            var attachInfo = new RgenAttachInfo
            {
                AttachedRenderers = Renderers.Select(r => r.Renderer).ToList(),
            };

            var storageType = StorageType;
            if (storageType == DirectivesManager.EDirectivesStorageType.Undefined)
            {
                // Undefined keeps the item's current storage when it already has directives.
                // Otherwise it uses ProjectFile if the item supports it, and the solution file if
                // not.
                if (loaderInfo.OriginalAttachInfo != null && loaderInfo.Loader.LoaderType != DirectivesManager.EDirectivesStorageType.Undefined)
                {
                    storageType = loaderInfo.Loader.LoaderType;
                }
                else if (projectItem.InProjectFileCapable)
                {
                    storageType = DirectivesManager.EDirectivesStorageType.ProjectFile;
                }
                else
                {
                    storageType = DirectivesManager.EDirectivesStorageType.SolutionAdditionalFile;
                }
            }

            var executionTrigger = default(ExecutionTrigger);
            // -1 keeps the stored trigger. A new attachment gets the custom tool when the item is
            // project-file capable, and file save otherwise.
            if (ExecutionTrigger == -1)
            {
                if (loaderInfo.OriginalAttachInfo != null)
                {
                    executionTrigger = loaderInfo.OriginalAttachInfo.ExecutionTrigger;
                }
                else if (projectItem.InProjectFileCapable)
                {
                    executionTrigger = Generators.ExecutionTrigger.CustomTool;
                }
                else
                {
                    executionTrigger = Generators.ExecutionTrigger.Save;
                }
            }
            else
            {
                executionTrigger = (ExecutionTrigger)ExecutionTrigger;
            }

            bool isEnabled;
            // -1 keeps the stored flag, and a new attachment is enabled.
            if (IsEnabled == -1)
            {
                if (loaderInfo.OriginalAttachInfo != null)
                {
                    isEnabled = loaderInfo.OriginalAttachInfo.IsEnabled;
                }
                else
                {
                    isEnabled = true;
                }
            }
            else
            {
                isEnabled = IsEnabled != 0;
            }

            attachInfo.ExecutionTrigger = executionTrigger;
            attachInfo.IsEnabled = isEnabled;
            // OldCustomTool is copied from the original directives, and is null for a new
            // attachment.
            attachInfo.OldCustomTool = loaderInfo.OriginalAttachInfo == null ? null : loaderInfo.OriginalAttachInfo.OldCustomTool;

            loader.LoaderType = storageType;
            // The id and elapsed time go to the execution log, which is written only for triggers
            // other than the custom tool.
            var id = Guid.NewGuid();
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                loader.Attach(attachInfo);
                sw.Stop();
                if (executionTrigger != Generators.ExecutionTrigger.CustomTool)
                {
                    VsPackage.Current.LogGeneratorExecution(id, "Attach", projectItem, sw.Elapsed, null);
                }
            }
            catch (Exception ex)
            {
                sw.Stop();
                // The innermost exception is logged and rethrown, so callers see the root cause
                // rather than the wrappers around it.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                if (executionTrigger != Generators.ExecutionTrigger.CustomTool)
                {
                    VsPackage.Current.LogGeneratorExecution(id, "Attach", projectItem, sw.Elapsed, ex);
                }

                throw ex;
            }
        }

    }
}
