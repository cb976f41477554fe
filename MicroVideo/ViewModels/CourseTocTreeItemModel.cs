/*
 * Builds a lazily loaded tree of courses and their table-of-contents chapters for binding in WPF.
 * Create makes a hidden root whose children are course nodes, taken from the WCF client or from a
 * given array. A node that may have children holds the shared placeholder _temp, so it shows as
 * expandable before anything is fetched. Setting IsExpanded replaces the placeholder through
 * LoadChildren, which asks the service for a course's top chapters or a chapter's subchapters and
 * applies the static depth limit; Init then links Parent references and announces Children. The
 * static depth and root are shared by every tree built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ZalneNix;
using ServiceReferenceMv = ZalneNix.ServiceReferenceMv;

namespace MicroVideo.ViewModels
{
    public class CourseTocTreeItemModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Written by each Create, so it refers to the hidden root of the most recently built tree.
        /// </summary>
        static CourseTocTreeItemModel _rootItem;
        bool _isExpanded;
        object _current;
        CourseTocTreeItemModel _parent;
        List<CourseTocTreeItemModel> _children;
        /// <summary>
        /// One shared instance. HasChildren and IsExpanded find it by reference, so the same object
        /// marks every unloaded node in every tree.
        /// </summary>
        private static readonly CourseTocTreeItemModel _temp = new CourseTocTreeItemModel(null);
        /// <summary>
        /// Shared by every tree, and changed only by Create with a depth: the number of chapter
        /// levels shown. With the default 0, no chapter is ever forced to be a leaf.
        /// </summary>
        private static int depth = 0;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsExpanded"));
                    }
                }
                // Checked on every set, whether the node expands or collapses. It loads only while
                // the placeholder is still the sole child. An empty load leaves Children empty,
                // which counts as loaded; a failed one puts the placeholder back to try again.
                if (!HasChildren())
                {
                    Children.Remove(_temp);
                    LoadChildren();
                }
            }
        }

        public object Current
        {
            get { return _current; }
            set { _current = value; }
        }

        /// <summary>
        /// A course shows SchoolParagraphName and CourseName joined by " - ", a chapter shows its
        /// TocTitle, and anything else, including the placeholder, shows an empty string.
        /// </summary>
        public String DisplayText
        {
            get
            {
                string str = "";
                if (Current != null)
                {
                    var course = Current as ServiceReferenceMv.View_Course;
                    if (course != null)
                    {
                        str = string.Format("{0} - {1}", course.SchoolParagraphName, course.CourseName);
                    }
                    else
                    {
                        var courseToc = Current as ServiceReferenceMv.Course_Toc;
                        if (courseToc != null)
                        {
                            str = courseToc.TocTitle;
                        }
                    }
                }
                return str;
            }
        }

        /// <summary>
        /// Courses and nodes without Current show the collapsed icon. Chapters with Kid show the
        /// expanded or collapsed icon by IsExpanded, and chapters without Kid show the node icon.
        /// </summary>
        public String ImageUrl
        {
            get
            {
                string url = "/MicroVideo;component/Images/Tree/collapsed.png";
                if (Current != null)
                {
                    var courseToc = Current as ServiceReferenceMv.Course_Toc;
                    if (courseToc != null)
                    {
                        if (courseToc.Kid)
                        {
                            if (IsExpanded)
                                url = "/MicroVideo;component/Images/Tree/expanded.png";
                            else
                                url = "/MicroVideo;component/Images/Tree/collapsed.png";
                        }
                        else
                        {
                            url = "/MicroVideo;component/Images/Tree/node.png";
                        }
                    }
                }
                return url;
            }
        }

        public CourseTocTreeItemModel Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public List<CourseTocTreeItemModel> Children
        {
            get { return _children; }
            private set { _children = value; }
        }

        public static List<CourseTocTreeItemModel> Create()
        {
            CourseTocTreeItemModel item = new CourseTocTreeItemModel(null);
            _rootItem = item;
            // The constructor gave the root a placeholder; clearing it leaves only course nodes,
            // so an empty result is an empty list.
            item.Children.Clear();
            if (ThisGlobal.WcfClient != null)
            {
                try
                {
                    // Opening a scope on the client channel makes a fresh OperationContext current
                    // for the calls made inside it, including GetCourses.
                    using (new System.ServiceModel.OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        AddInUtility.AddMessageHeader();
                        ServiceReferenceMv.View_Course[] courses = ThisGlobal.WcfClient.GetCourses();
                        foreach (ServiceReferenceMv.View_Course course in courses)
                        {
                            item.Children.Add(new CourseTocTreeItemModel(course));
                        }
                    }
                }
                catch
                {
                }
            }
            // With no client, or if GetCourses throws, no course is added and no exception reaches
            // the caller.
            return item.Children;
        }

        /// <summary>
        /// Builds the tree from a ready array without calling the service; depth keeps whatever
        /// value an earlier call set.
        /// </summary>
        public static List<CourseTocTreeItemModel> Create(ServiceReferenceMv.View_Course[] coures)
        {
            CourseTocTreeItemModel item = new CourseTocTreeItemModel(null);
            _rootItem = item;
            item.Children.Clear();
            foreach (ServiceReferenceMv.View_Course course in coures)
            {
                item.Children.Add(new CourseTocTreeItemModel(course));
            }
            return item.Children;
        }
        public static List<CourseTocTreeItemModel> Create(ServiceReferenceMv.View_Course[] coures, int _depth)
        {
            // depth is static and is read only when nodes expand, so the new limit also applies to
            // unloaded nodes of trees built earlier.
            depth = _depth;
            return CourseTocTreeItemModel.Create(coures);
        }

        /// <summary>
        /// The root and course nodes always get the placeholder. A chapter gets it only when Kid is
        /// true, so a chapter with Kid false can never be expanded.
        /// </summary>
        private CourseTocTreeItemModel(object currentObject)
        {
            Current = currentObject;
            Children = new List<CourseTocTreeItemModel>();
            ServiceReferenceMv.Course_Toc courseToc = Current as ServiceReferenceMv.Course_Toc;
            if (courseToc != null)
            {
                if (courseToc.Kid)
                    Children.Add(CourseTocTreeItemModel._temp);
            }
            else
            {
                Children.Add(CourseTocTreeItemModel._temp);
            }
        }

        /// <summary>
        /// Gives each loaded child a Parent and recurses into children that are already loaded; a
        /// node that still holds only the placeholder ends the recursion.
        /// </summary>
        void Init()
        {
            if (!HasChildren()) return;
            foreach (var item in Children)
            {
                item.Parent = this;
                item.Init();
            }
            // Announces Children once this node's list is filled, so a bound view reads it again.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Children"));
            }
        }

        /// <summary>
        /// Runs the service calls synchronously on the thread that set IsExpanded.
        /// </summary>
        void LoadChildren()
        {
            if (Current != null)
            {
                ServiceReferenceMv.View_Course course = Current as ServiceReferenceMv.View_Course;
                if (course != null)
                {
                    int courseId = course.CourseId;
                    if (ThisGlobal.WcfClient != null)
                    {
                        try
                        {
                            using (new System.ServiceModel.OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                            {
                                AddInUtility.AddMessageHeader();
                                // A course's top chapters are requested with the negated course
                                // id: course 7 asks for -7.
                                ServiceReferenceMv.Course_Toc[] tocs = ThisGlobal.WcfClient.GetCourse_Tocs(-1 * courseId);
                                foreach (ServiceReferenceMv.Course_Toc course_toc in tocs)
                                {
                                    // Top chapters are level 1: with a limit of one they are leaves.
                                    if (depth == 1)
                                    {
                                        course_toc.Kid = false;
                                    }
                                    CourseTocTreeItemModel item = new CourseTocTreeItemModel(course_toc);
                                    Children.Add(item);
                                }
                            }
                        }
                        catch
                        {
                            // Not loaded: the placeholder comes back, so the next expand tries again.
                            Children.Clear();
                            Children.Add(_temp);
                        }
                    }
                }
                else
                {
                    ServiceReferenceMv.Course_Toc pcourseToc = Current as ServiceReferenceMv.Course_Toc;
                    if (pcourseToc != null)
                    {
                        int pid = pcourseToc.TocId;
                        // The number of TocPath parts gives the chapter's level. For example, the
                        // path 3,8 gives 2, so with depth 3 its children reach 2 + 1 = 3 and
                        // become leaves.
                        int parentDepth = pcourseToc.TocPath.Split(',').Length;
                        if (ThisGlobal.WcfClient != null)
                        {
                            try
                            {
                                using (new System.ServiceModel.OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                                {
                                    AddInUtility.AddMessageHeader();
                                    ServiceReferenceMv.Course_Toc[] tocs = ThisGlobal.WcfClient.GetCourse_Tocs(pid);
                                    foreach (ServiceReferenceMv.Course_Toc course_toc in tocs)
                                    {
                                        // The children are one level below the parent's part
                                        // count. At the depth limit each child is marked childless.
                                        // It then gets no placeholder and never loads further.
                                        if (depth > 0 && parentDepth + 1 >= depth)
                                        {
                                            course_toc.Kid = false;
                                        }
                                        CourseTocTreeItemModel item = new CourseTocTreeItemModel(course_toc);
                                        Children.Add(item);
                                    }
                                }
                            }
                            catch
                            {
                                // Not loaded: the placeholder comes back, so the next expand tries again.
                                Children.Clear();
                                Children.Add(_temp);
                            }
                        }
                    }
                }
                // Also runs after a failed load; then only the placeholder is present and Init
                // returns at once.
                Init();
            }
        }

        /// <summary>
        /// True once loading has run, even when it found nothing, because an empty list counts.
        /// False only when the placeholder is the sole child.
        /// </summary>
        bool HasChildren()
        {
            return !(Children.Count == 1 && Children[0] == CourseTocTreeItemModel._temp);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
