namespace Mellero.Player.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder により、ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Mellero.Player.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースに対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Config {
            get {
                return ResourceManager.GetString("Config", resourceCulture);
            }
        }
        
        public static string str_AppName {
            get {
                return ResourceManager.GetString("str_AppName", resourceCulture);
            }
        }
        
        public static string str_AskExitGame {
            get {
                return ResourceManager.GetString("str_AskExitGame", resourceCulture);
            }
        }
        
        public static string str_Caution {
            get {
                return ResourceManager.GetString("str_Caution", resourceCulture);
            }
        }
        
        public static string str_CompanyFolderName {
            get {
                return ResourceManager.GetString("str_CompanyFolderName", resourceCulture);
            }
        }
        
        public static string str_ConfigFileName {
            get {
                return ResourceManager.GetString("str_ConfigFileName", resourceCulture);
            }
        }
        
        public static string str_ConfigFolderName {
            get {
                return ResourceManager.GetString("str_ConfigFolderName", resourceCulture);
            }
        }
        
        public static string str_Debug_EventSwitchOff {
            get {
                return ResourceManager.GetString("str_Debug_EventSwitchOff", resourceCulture);
            }
        }
        
        public static string str_Debug_EventSwitchOn {
            get {
                return ResourceManager.GetString("str_Debug_EventSwitchOn", resourceCulture);
            }
        }
        
        public static string str_Error {
            get {
                return ResourceManager.GetString("str_Error", resourceCulture);
            }
        }
        
        public static string str_Error_DotNetError {
            get {
                return ResourceManager.GetString("str_Error_DotNetError", resourceCulture);
            }
        }
        
        public static string str_Error_GraphicError {
            get {
                return ResourceManager.GetString("str_Error_GraphicError", resourceCulture);
            }
        }
        
        public static string str_Error_InitializeError {
            get {
                return ResourceManager.GetString("str_Error_InitializeError", resourceCulture);
            }
        }
        
        public static string str_Error_IsNotSgbProject {
            get {
                return ResourceManager.GetString("str_Error_IsNotSgbProject", resourceCulture);
            }
        }
        
        public static string str_Error_OpenGLError {
            get {
                return ResourceManager.GetString("str_Error_OpenGLError", resourceCulture);
            }
        }
        
        public static string str_Error_SoundDeviceNotFound {
            get {
                return ResourceManager.GetString("str_Error_SoundDeviceNotFound", resourceCulture);
            }
        }
        
        public static string str_Error_SoundError {
            get {
                return ResourceManager.GetString("str_Error_SoundError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_BadCubemapLayout {
            get {
                return ResourceManager.GetString("str_GfxFile_BadCubemapLayout", resourceCulture);
            }
        }
        
        public static string str_GfxFile_FragmentShaderCompileError {
            get {
                return ResourceManager.GetString("str_GfxFile_FragmentShaderCompileError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_MeshWithoutMaterial {
            get {
                return ResourceManager.GetString("str_GfxFile_MeshWithoutMaterial", resourceCulture);
            }
        }
        
        public static string str_GfxFile_ShaderFileNotFound {
            get {
                return ResourceManager.GetString("str_GfxFile_ShaderFileNotFound", resourceCulture);
            }
        }
        
        public static string str_GfxFile_ShaderLinkError {
            get {
                return ResourceManager.GetString("str_GfxFile_ShaderLinkError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_TextureBadFormat {
            get {
                return ResourceManager.GetString("str_GfxFile_TextureBadFormat", resourceCulture);
            }
        }
        
        public static string str_GfxFile_UndefinedError {
            get {
                return ResourceManager.GetString("str_GfxFile_UndefinedError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_UnTriangulate {
            get {
                return ResourceManager.GetString("str_GfxFile_UnTriangulate", resourceCulture);
            }
        }
        
        public static string str_GfxFile_VertexAttributeColorError {
            get {
                return ResourceManager.GetString("str_GfxFile_VertexAttributeColorError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_VertexAttributeNormalError {
            get {
                return ResourceManager.GetString("str_GfxFile_VertexAttributeNormalError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_VertexAttributePositionError {
            get {
                return ResourceManager.GetString("str_GfxFile_VertexAttributePositionError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_VertexAttributeSkinWeightError {
            get {
                return ResourceManager.GetString("str_GfxFile_VertexAttributeSkinWeightError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_VertexAttributeTangentError {
            get {
                return ResourceManager.GetString("str_GfxFile_VertexAttributeTangentError", resourceCulture);
            }
        }
        
        public static string str_GfxFile_VertexAttributeUV0Error {
            get {
                return ResourceManager.GetString("str_GfxFile_VertexAttributeUV0Error", resourceCulture);
            }
        }
        
        public static string str_GfxFile_VertexAttributeUV1Error {
            get {
                return ResourceManager.GetString("str_GfxFile_VertexAttributeUV1Error", resourceCulture);
            }
        }
        
        public static string str_GfxFile_VertexShaderCompileError {
            get {
                return ResourceManager.GetString("str_GfxFile_VertexShaderCompileError", resourceCulture);
            }
        }
        
        public static string str_htmlMoviePlayer {
            get {
                return ResourceManager.GetString("str_htmlMoviePlayer", resourceCulture);
            }
        }
        
        public static string str_LoadingText {
            get {
                return ResourceManager.GetString("str_LoadingText", resourceCulture);
            }
        }
        
        public static string str_TrialVersion {
            get {
                return ResourceManager.GetString("str_TrialVersion", resourceCulture);
            }
        }
        
        public static string str_WarnimgCantFindFile2 {
            get {
                return ResourceManager.GetString("str_WarnimgCantFindFile2", resourceCulture);
            }
        }
        
        public static string str_WarnimgConfigFileLine {
            get {
                return ResourceManager.GetString("str_WarnimgConfigFileLine", resourceCulture);
            }
        }
        
        public static string str_Warning {
            get {
                return ResourceManager.GetString("str_Warning", resourceCulture);
            }
        }
        
        public static string str_WarningBrokenFile {
            get {
                return ResourceManager.GetString("str_WarningBrokenFile", resourceCulture);
            }
        }
        
        public static string str_WarningCantFindFile {
            get {
                return ResourceManager.GetString("str_WarningCantFindFile", resourceCulture);
            }
        }
    }
}
