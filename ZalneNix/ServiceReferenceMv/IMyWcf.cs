namespace ZalneNix.ServiceReferenceMv {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReferenceMv.IMyWcf")]
    public interface IMyWcf {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetUser", ReplyAction="http://tempuri.org/IMyWcf/GetUserResponse")]
        ZalneNix.ServiceReferenceMv.UserProfile GetUser(string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetUser", ReplyAction="http://tempuri.org/IMyWcf/GetUserResponse")]
        System.IAsyncResult BeginGetUser(string username, string password, System.AsyncCallback callback, object asyncState);
        
        ZalneNix.ServiceReferenceMv.UserProfile EndGetUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResourceForUserNoAudi", ReplyAction="http://tempuri.org/IMyWcf/GetResourceForUserNoAudiResponse")]
        View_Course_Resource[] GetResourceForUserNoAudi(int userId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResourceForUserNoAudi", ReplyAction="http://tempuri.org/IMyWcf/GetResourceForUserNoAudiResponse")]
        System.IAsyncResult BeginGetResourceForUserNoAudi(int userId, System.AsyncCallback callback, object asyncState);
        
        View_Course_Resource[] EndGetResourceForUserNoAudi(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResourceForUser", ReplyAction="http://tempuri.org/IMyWcf/GetResourceForUserResponse")]
        View_Course_Resource[] GetResourceForUser(int userId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResourceForUser", ReplyAction="http://tempuri.org/IMyWcf/GetResourceForUserResponse")]
        System.IAsyncResult BeginGetResourceForUser(int userId, System.AsyncCallback callback, object asyncState);
        
        View_Course_Resource[] EndGetResourceForUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResourceLearnForUser", ReplyAction="http://tempuri.org/IMyWcf/GetResourceLearnForUserResponse")]
        View_Course_ResourceLearn[] GetResourceLearnForUser(int userId);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResourceLearnForUser", ReplyAction="http://tempuri.org/IMyWcf/GetResourceLearnForUserResponse")]
        System.IAsyncResult BeginGetResourceLearnForUser(int userId, System.AsyncCallback callback, object asyncState);
        
        View_Course_ResourceLearn[] EndGetResourceLearnForUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResourceOtherForUser", ReplyAction="http://tempuri.org/IMyWcf/GetResourceOtherForUserResponse")]
        View_Course_ResourceOther[] GetResourceOtherForUser(int userId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResourceOtherForUser", ReplyAction="http://tempuri.org/IMyWcf/GetResourceOtherForUserResponse")]
        System.IAsyncResult BeginGetResourceOtherForUser(int userId, System.AsyncCallback callback, object asyncState);
        
        View_Course_ResourceOther[] EndGetResourceOtherForUser(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResourceMediaFile", ReplyAction="http://tempuri.org/IMyWcf/GetResourceMediaFileResponse")]
        string GetResourceMediaFile(long resourceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResourceMediaFile", ReplyAction="http://tempuri.org/IMyWcf/GetResourceMediaFileResponse")]
        System.IAsyncResult BeginGetResourceMediaFile(long resourceId, System.AsyncCallback callback, object asyncState);
        
        string EndGetResourceMediaFile(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResourceMediaUrl", ReplyAction="http://tempuri.org/IMyWcf/GetResourceMediaUrlResponse")]
        string GetResourceMediaUrl(long resourceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResourceMediaUrl", ReplyAction="http://tempuri.org/IMyWcf/GetResourceMediaUrlResponse")]
        System.IAsyncResult BeginGetResourceMediaUrl(long resourceId, System.AsyncCallback callback, object asyncState);
        
        string EndGetResourceMediaUrl(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetCourses", ReplyAction="http://tempuri.org/IMyWcf/GetCoursesResponse")]
        View_Course[] GetCourses();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetCourses", ReplyAction="http://tempuri.org/IMyWcf/GetCoursesResponse")]
        System.IAsyncResult BeginGetCourses(System.AsyncCallback callback, object asyncState);
        
        View_Course[] EndGetCourses(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetMyCourses", ReplyAction="http://tempuri.org/IMyWcf/GetMyCoursesResponse")]
        View_Course[] GetMyCourses(int userId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetMyCourses", ReplyAction="http://tempuri.org/IMyWcf/GetMyCoursesResponse")]
        System.IAsyncResult BeginGetMyCourses(int userId, System.AsyncCallback callback, object asyncState);
        
        View_Course[] EndGetMyCourses(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetMyLearnCaseCourses", ReplyAction="http://tempuri.org/IMyWcf/GetMyLearnCaseCoursesResponse")]
        View_Course[] GetMyLearnCaseCourses(int userId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetMyLearnCaseCourses", ReplyAction="http://tempuri.org/IMyWcf/GetMyLearnCaseCoursesResponse")]
        System.IAsyncResult BeginGetMyLearnCaseCourses(int userId, System.AsyncCallback callback, object asyncState);
        
        View_Course[] EndGetMyLearnCaseCourses(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetCourse_Tocs", ReplyAction="http://tempuri.org/IMyWcf/GetCourse_TocsResponse")]
        Course_Toc[] GetCourse_Tocs(int parentId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetCourse_Tocs", ReplyAction="http://tempuri.org/IMyWcf/GetCourse_TocsResponse")]
        System.IAsyncResult BeginGetCourse_Tocs(int parentId, System.AsyncCallback callback, object asyncState);
        
        Course_Toc[] EndGetCourse_Tocs(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetTocPathTitle", ReplyAction="http://tempuri.org/IMyWcf/GetTocPathTitleResponse")]
        string GetTocPathTitle(int tocId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetTocPathTitle", ReplyAction="http://tempuri.org/IMyWcf/GetTocPathTitleResponse")]
        System.IAsyncResult BeginGetTocPathTitle(int tocId, System.AsyncCallback callback, object asyncState);
        
        string EndGetTocPathTitle(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/UploadResource", ReplyAction="http://tempuri.org/IMyWcf/UploadResourceResponse")]
        View_Course_Resource UploadResource(Course_Resource_Upload resource_Up);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/UploadResource", ReplyAction="http://tempuri.org/IMyWcf/UploadResourceResponse")]
        System.IAsyncResult BeginUploadResource(Course_Resource_Upload resource_Up, System.AsyncCallback callback, object asyncState);
        
        View_Course_Resource EndUploadResource(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/UploadResourceLearn", ReplyAction="http://tempuri.org/IMyWcf/UploadResourceLearnResponse")]
        View_Course_ResourceLearn UploadResourceLearn(Course_ResourceLearn_Upload learn_Up);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/UploadResourceLearn", ReplyAction="http://tempuri.org/IMyWcf/UploadResourceLearnResponse")]
        System.IAsyncResult BeginUploadResourceLearn(Course_ResourceLearn_Upload learn_Up, System.AsyncCallback callback, object asyncState);

        View_Course_ResourceLearn EndUploadResourceLearn(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/UploadResourceOther", ReplyAction="http://tempuri.org/IMyWcf/UploadResourceOtherResponse")]
        View_Course_ResourceOther UploadResourceOther(Course_ResourceOther_Upload other_Up);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/UploadResourceOther", ReplyAction="http://tempuri.org/IMyWcf/UploadResourceOtherResponse")]
        System.IAsyncResult BeginUploadResourceOther(Course_ResourceOther_Upload other_Up, System.AsyncCallback callback, object asyncState);
        
        View_Course_ResourceOther EndUploadResourceOther(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/DeleteResource", ReplyAction="http://tempuri.org/IMyWcf/DeleteResourceResponse")]
        bool DeleteResource(out string message, long resourceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/DeleteResource", ReplyAction="http://tempuri.org/IMyWcf/DeleteResourceResponse")]
        System.IAsyncResult BeginDeleteResource(long resourceId, System.AsyncCallback callback, object asyncState);
        
        bool EndDeleteResource(out string message, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/DeleteResourceLearn", ReplyAction="http://tempuri.org/IMyWcf/DeleteResourceLearnResponse")]
        bool DeleteResourceLearn(out string message, long resLearnId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/DeleteResourceLearn", ReplyAction="http://tempuri.org/IMyWcf/DeleteResourceLearnResponse")]
        System.IAsyncResult BeginDeleteResourceLearn(long resLearnId, System.AsyncCallback callback, object asyncState);
        
        bool EndDeleteResourceLearn(out string message, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/DeleteResourceOther", ReplyAction="http://tempuri.org/IMyWcf/DeleteResourceOtherResponse")]
        bool DeleteResourceOther(out string message, long resourceOtherId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/DeleteResourceOther", ReplyAction="http://tempuri.org/IMyWcf/DeleteResourceOtherResponse")]
        System.IAsyncResult BeginDeleteResourceOther(long resourceOtherId, System.AsyncCallback callback, object asyncState);
        
        bool EndDeleteResourceOther(out string message, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/UploadQuestion", ReplyAction="http://tempuri.org/IMyWcf/UploadQuestionResponse")]
        long UploadQuestion(Course_Resource_Question_Insert question);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/UploadQuestion", ReplyAction="http://tempuri.org/IMyWcf/UploadQuestionResponse")]
        System.IAsyncResult BeginUploadQuestion(Course_Resource_Question_Insert question, System.AsyncCallback callback, object asyncState);
        
        long EndUploadQuestion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/UploadQuestionLearn", ReplyAction="http://tempuri.org/IMyWcf/UploadQuestionLearnResponse")]
        long UploadQuestionLearn(Course_ResourceLearn_Question_Insert question);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/UploadQuestionLearn", ReplyAction="http://tempuri.org/IMyWcf/UploadQuestionLearnResponse")]
        System.IAsyncResult BeginUploadQuestionLearn(Course_ResourceLearn_Question_Insert question, System.AsyncCallback callback, object asyncState);
        
        long EndUploadQuestionLearn(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/StoreBinaryToDatabase", ReplyAction="http://tempuri.org/IMyWcf/StoreBinaryToDatabaseResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ZalneNix.ServiceReferenceMv.UserProfile))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_Resource[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_Resource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceLearn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceLearn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceOther[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceOther))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_User[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_User))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Toc[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Toc))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Resource_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceLearn_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceOther_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Resource_Question_Insert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceLearn_Question_Insert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_Resource_Question[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_Resource_Question))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_ResourceLearn_Question[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_ResourceLearn_Question))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Resource[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Resource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_ResourceOther[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_ResourceOther))]
        bool StoreBinaryToDatabase(out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName, byte[] value);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/StoreBinaryToDatabase", ReplyAction="http://tempuri.org/IMyWcf/StoreBinaryToDatabaseResponse")]
        System.IAsyncResult BeginStoreBinaryToDatabase(string tableName, string keyFieldName, object keyFieldValue, string fieldName, byte[] value, System.AsyncCallback callback, object asyncState);
        
        bool EndStoreBinaryToDatabase(out string message, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/StoreStringMAXToDatabase", ReplyAction="http://tempuri.org/IMyWcf/StoreStringMAXToDatabaseResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ZalneNix.ServiceReferenceMv.UserProfile))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_Resource[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_Resource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceLearn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceLearn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceOther[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceOther))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_User[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_User))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Toc[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Toc))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Resource_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceLearn_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceOther_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Resource_Question_Insert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceLearn_Question_Insert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_Resource_Question[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_Resource_Question))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_ResourceLearn_Question[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_ResourceLearn_Question))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Resource[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Resource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_ResourceOther[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_ResourceOther))]
        bool StoreStringMAXToDatabase(out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName, string value);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/StoreStringMAXToDatabase", ReplyAction="http://tempuri.org/IMyWcf/StoreStringMAXToDatabaseResponse")]
        System.IAsyncResult BeginStoreStringMAXToDatabase(string tableName, string keyFieldName, object keyFieldValue, string fieldName, string value, System.AsyncCallback callback, object asyncState);
        
        bool EndStoreStringMAXToDatabase(out string message, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetCourse_Resource_Question", ReplyAction="http://tempuri.org/IMyWcf/GetCourse_Resource_QuestionResponse")]
        view_Course_Resource_Question[] GetCourse_Resource_Question(long resourceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetCourse_Resource_Question", ReplyAction="http://tempuri.org/IMyWcf/GetCourse_Resource_QuestionResponse")]
        System.IAsyncResult BeginGetCourse_Resource_Question(long resourceId, System.AsyncCallback callback, object asyncState);
        
        view_Course_Resource_Question[] EndGetCourse_Resource_Question(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetCourse_ResourceLearn_Question", ReplyAction="http://tempuri.org/IMyWcf/GetCourse_ResourceLearn_QuestionResponse")]
        view_Course_ResourceLearn_Question[] GetCourse_ResourceLearn_Question(long resLearnId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetCourse_ResourceLearn_Question", ReplyAction="http://tempuri.org/IMyWcf/GetCourse_ResourceLearn_QuestionResponse")]
        System.IAsyncResult BeginGetCourse_ResourceLearn_Question(long resLearnId, System.AsyncCallback callback, object asyncState);
        
        view_Course_ResourceLearn_Question[] EndGetCourse_ResourceLearn_Question(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/DeleteQuestion", ReplyAction="http://tempuri.org/IMyWcf/DeleteQuestionResponse")]
        bool DeleteQuestion(long questionID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/DeleteQuestion", ReplyAction="http://tempuri.org/IMyWcf/DeleteQuestionResponse")]
        System.IAsyncResult BeginDeleteQuestion(long questionID, System.AsyncCallback callback, object asyncState);
        
        bool EndDeleteQuestion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/DeleteQuestionLearn", ReplyAction="http://tempuri.org/IMyWcf/DeleteQuestionLearnResponse")]
        bool DeleteQuestionLearn(long questionID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/DeleteQuestionLearn", ReplyAction="http://tempuri.org/IMyWcf/DeleteQuestionLearnResponse")]
        System.IAsyncResult BeginDeleteQuestionLearn(long questionID, System.AsyncCallback callback, object asyncState);
        
        bool EndDeleteQuestionLearn(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResource_Search", ReplyAction="http://tempuri.org/IMyWcf/GetResource_SearchResponse")]
        View_Resource[] GetResource_Search(int id, int userId, string searchtext, int pagesize, int page);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResource_Search", ReplyAction="http://tempuri.org/IMyWcf/GetResource_SearchResponse")]
        System.IAsyncResult BeginGetResource_Search(int id, int userId, string searchtext, int pagesize, int page, System.AsyncCallback callback, object asyncState);
        
        View_Resource[] EndGetResource_Search(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResource_SearchABCD", ReplyAction="http://tempuri.org/IMyWcf/GetResource_SearchABCDResponse")]
        View_Resource[] GetResource_SearchABCD(int id, int userId, string searchtext, string appraisalResult, int pagesize, int page);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResource_SearchABCD", ReplyAction="http://tempuri.org/IMyWcf/GetResource_SearchABCDResponse")]
        System.IAsyncResult BeginGetResource_SearchABCD(int id, int userId, string searchtext, string appraisalResult, int pagesize, int page, System.AsyncCallback callback, object asyncState);
        
        View_Resource[] EndGetResource_SearchABCD(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetResourceOther_Search", ReplyAction="http://tempuri.org/IMyWcf/GetResourceOther_SearchResponse")]
        View_ResourceOther[] GetResourceOther_Search(int id, int userId, string searchtext, int pagesize, int page);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetResourceOther_Search", ReplyAction="http://tempuri.org/IMyWcf/GetResourceOther_SearchResponse")]
        System.IAsyncResult BeginGetResourceOther_Search(int id, int userId, string searchtext, int pagesize, int page, System.AsyncCallback callback, object asyncState);
        
        View_ResourceOther[] EndGetResourceOther_Search(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/GetDataSet", ReplyAction="http://tempuri.org/IMyWcf/GetDataSetResponse")]
        System.Data.DataSet GetDataSet(out string message, string sql);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/GetDataSet", ReplyAction="http://tempuri.org/IMyWcf/GetDataSetResponse")]
        System.IAsyncResult BeginGetDataSet(string sql, System.AsyncCallback callback, object asyncState);
        
        System.Data.DataSet EndGetDataSet(out string message, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/ReadBinaryFromDatabase", ReplyAction="http://tempuri.org/IMyWcf/ReadBinaryFromDatabaseResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ZalneNix.ServiceReferenceMv.UserProfile))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_Resource[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_Resource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceLearn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceLearn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceOther[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_ResourceOther))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_User[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Course_User))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Toc[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Toc))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Resource_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceLearn_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceOther_Upload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_Resource_Question_Insert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Course_ResourceLearn_Question_Insert))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_Resource_Question[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_Resource_Question))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_ResourceLearn_Question[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(view_Course_ResourceLearn_Question))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Resource[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_Resource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_ResourceOther[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(View_ResourceOther))]
        bool ReadBinaryFromDatabase(out byte[] value, out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/ReadBinaryFromDatabase", ReplyAction="http://tempuri.org/IMyWcf/ReadBinaryFromDatabaseResponse")]
        System.IAsyncResult BeginReadBinaryFromDatabase(string tableName, string keyFieldName, object keyFieldValue, string fieldName, System.AsyncCallback callback, object asyncState);
        
        bool EndReadBinaryFromDatabase(out byte[] value, out string message, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMyWcf/Update_ResourceLearn_Res", ReplyAction="http://tempuri.org/IMyWcf/Update_ResourceLearn_ResResponse")]
        bool Update_ResourceLearn_Res(long resLearnId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IMyWcf/Update_ResourceLearn_Res", ReplyAction="http://tempuri.org/IMyWcf/Update_ResourceLearn_ResResponse")]
        System.IAsyncResult BeginUpdate_ResourceLearn_Res(long resLearnId, System.AsyncCallback callback, object asyncState);
        
        bool EndUpdate_ResourceLearn_Res(System.IAsyncResult result);
    }
}
