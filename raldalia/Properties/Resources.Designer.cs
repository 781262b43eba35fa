namespace raldalia.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直してください。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("raldalia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型付けされたこのリソース クラスを使用して、すべての検索リソースの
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
        
        /// <summary>
        ///   Purentro Version 1.0.0 の類似した文字列を検索します。
        /// </summary>
        public static string AboutTitle {
            get {
                return ResourceManager.GetString("AboutTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Purentro の類似した文字列を検索します。
        /// </summary>
        public static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Version 1.0.0 の類似した文字列を検索します。
        /// </summary>
        public static string ApplicationVersion {
            get {
                return ResourceManager.GetString("ApplicationVersion", resourceCulture);
            }
        }
        
        public static string AuthorName {
            get {
                return ResourceManager.GetString("AuthorName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   / の類似した文字列を検索します。
        /// </summary>
        public static string BarSeparate {
            get {
                return ResourceManager.GetString("BarSeparate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   bar の類似した文字列を検索します。
        /// </summary>
        public static string BarTime {
            get {
                return ResourceManager.GetString("BarTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   キャンセル の類似した文字列を検索します。
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Purentro.ini の類似した文字列を検索します。
        /// </summary>
        public static string ConfigFile {
            get {
                return ResourceManager.GetString("ConfigFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   表示 の類似した文字列を検索します。
        /// </summary>
        public static string ContextMenuDisplay {
            get {
                return ResourceManager.GetString("ContextMenuDisplay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ミュート の類似した文字列を検索します。
        /// </summary>
        public static string ContextMenuMute {
            get {
                return ResourceManager.GetString("ContextMenuMute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   録音 の類似した文字列を検索します。
        /// </summary>
        public static string ContextMenuRecord {
            get {
                return ResourceManager.GetString("ContextMenuRecord", resourceCulture);
            }
        }
        
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   既定値 の類似した文字列を検索します。
        /// </summary>
        public static string Default {
            get {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }
        
        public static string DenasuURL {
            get {
                return ResourceManager.GetString("DenasuURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   描画に失敗しました。 の類似した文字列を検索します。
        /// </summary>
        public static string DrawingError {
            get {
                return ResourceManager.GetString("DrawingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音が割り当てられていません の類似した文字列を検索します。
        /// </summary>
        public static string DrumNotMap {
            get {
                return ResourceManager.GetString("DrumNotMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ドラム設定 の類似した文字列を検索します。
        /// </summary>
        public static string DrumSettings {
            get {
                return ResourceManager.GetString("DrumSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏ファイル情報 の類似した文字列を検索します。
        /// </summary>
        public static string FileInfo {
            get {
                return ResourceManager.GetString("FileInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイルを開くのに失敗しました。 の類似した文字列を検索します。
        /// </summary>
        public static string FileOpenError {
            get {
                return ResourceManager.GetString("FileOpenError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Altキー の類似した文字列を検索します。
        /// </summary>
        public static string GestureAlt {
            get {
                return ResourceManager.GetString("GestureAlt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ctrlキー の類似した文字列を検索します。
        /// </summary>
        public static string GestureControl {
            get {
                return ResourceManager.GetString("GestureControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ブラウザが起動できませんでした。 の類似した文字列を検索します。
        /// </summary>
        public static string HelpError {
            get {
                return ResourceManager.GetString("HelpError", resourceCulture);
            }
        }
        
        public static string HelpURL {
            get {
                return ResourceManager.GetString("HelpURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Purentro の類似した文字列を検索します。
        /// </summary>
        public static string MainTitle {
            get {
                return ResourceManager.GetString("MainTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイル の類似した文字列を検索します。
        /// </summary>
        public static string MenuFile {
            get {
                return ResourceManager.GetString("MenuFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイルを閉じる の類似した文字列を検索します。
        /// </summary>
        public static string MenuFileCloseFile {
            get {
                return ResourceManager.GetString("MenuFileCloseFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Purentroを終了 の類似した文字列を検索します。
        /// </summary>
        public static string MenuFileExit {
            get {
                return ResourceManager.GetString("MenuFileExit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   最近使ったファイル の類似した文字列を検索します。
        /// </summary>
        public static string MenuFileMRU {
            get {
                return ResourceManager.GetString("MenuFileMRU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開く の類似した文字列を検索します。
        /// </summary>
        public static string MenuFileOpen {
            get {
                return ResourceManager.GetString("MenuFileOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再生リスト の類似した文字列を検索します。
        /// </summary>
        public static string MenuFilePlayList {
            get {
                return ResourceManager.GetString("MenuFilePlayList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   印刷 の類似した文字列を検索します。
        /// </summary>
        public static string MenuFilePrint {
            get {
                return ResourceManager.GetString("MenuFilePrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ヘルプ の類似した文字列を検索します。
        /// </summary>
        public static string MenuHelp {
            get {
                return ResourceManager.GetString("MenuHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   バージョン情報 の類似した文字列を検索します。
        /// </summary>
        public static string MenuHelpAbout {
            get {
                return ResourceManager.GetString("MenuHelpAbout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Purentroのホームページ の類似した文字列を検索します。
        /// </summary>
        public static string MenuHelpHelp {
            get {
                return ResourceManager.GetString("MenuHelpHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再生 の類似した文字列を検索します。
        /// </summary>
        public static string MenuPlay {
            get {
                return ResourceManager.GetString("MenuPlay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   次 の類似した文字列を検索します。
        /// </summary>
        public static string MenuPlayNext {
            get {
                return ResourceManager.GetString("MenuPlayNext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   一時停止 の類似した文字列を検索します。
        /// </summary>
        public static string MenuPlayPause {
            get {
                return ResourceManager.GetString("MenuPlayPause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再生 の類似した文字列を検索します。
        /// </summary>
        public static string MenuPlayPlay {
            get {
                return ResourceManager.GetString("MenuPlayPlay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   前 の類似した文字列を検索します。
        /// </summary>
        public static string MenuPlayPrev {
            get {
                return ResourceManager.GetString("MenuPlayPrev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   停止 の類似した文字列を検索します。
        /// </summary>
        public static string MenuPlayStop {
            get {
                return ResourceManager.GetString("MenuPlayStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ツール の類似した文字列を検索します。
        /// </summary>
        public static string MenuTool {
            get {
                return ResourceManager.GetString("MenuTool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   手 の類似した文字列を検索します。
        /// </summary>
        public static string MenuToolMouseHand {
            get {
                return ResourceManager.GetString("MenuToolMouseHand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   矢印 の類似した文字列を検索します。
        /// </summary>
        public static string MenuToolMouseSelect {
            get {
                return ResourceManager.GetString("MenuToolMouseSelect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   設定 の類似した文字列を検索します。
        /// </summary>
        public static string MenuToolOption {
            get {
                return ResourceManager.GetString("MenuToolOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   表示 の類似した文字列を検索します。
        /// </summary>
        public static string MenuView {
            get {
                return ResourceManager.GetString("MenuView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   カーソル表示 の類似した文字列を検索します。
        /// </summary>
        public static string MenuViewShowCursor {
            get {
                return ResourceManager.GetString("MenuViewShowCursor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1ページ の類似した文字列を検索します。
        /// </summary>
        public static string MenuViewSingle {
            get {
                return ResourceManager.GetString("MenuViewSingle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   2ページ の類似した文字列を検索します。
        /// </summary>
        public static string MenuViewTwoup {
            get {
                return ResourceManager.GetString("MenuViewTwoup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   名称なし の類似した文字列を検索します。
        /// </summary>
        public static string NoName {
            get {
                return ResourceManager.GetString("NoName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   決定ボタンを押すと現在の設定でドラム設定ファイルが作成されます。
        ///
        ///よろしいですか？ の類似した文字列を検索します。
        /// </summary>
        public static string NoticeDrumSettings {
            get {
                return ResourceManager.GetString("NoticeDrumSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OK の類似した文字列を検索します。
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏ファイル(*.mid;*.ppf)|*.mid;*.ppf|ドラム設定ファイル(*.dms)|*.dms の類似した文字列を検索します。
        /// </summary>
        public static string OpenDialogFilter {
            get {
                return ResourceManager.GetString("OpenDialogFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ドラム の類似した文字列を検索します。
        /// </summary>
        public static string OptionDrum {
            get {
                return ResourceManager.GetString("OptionDrum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音色 の類似した文字列を検索します。
        /// </summary>
        public static string OptionDrumInstrument {
            get {
                return ResourceManager.GetString("OptionDrumInstrument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音高 の類似した文字列を検索します。
        /// </summary>
        public static string OptionDrumNote {
            get {
                return ResourceManager.GetString("OptionDrumNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   種類 の類似した文字列を検索します。
        /// </summary>
        public static string OptionDrumType {
            get {
                return ResourceManager.GetString("OptionDrumType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   全般 の類似した文字列を検索します。
        /// </summary>
        public static string OptionGeneral {
            get {
                return ResourceManager.GetString("OptionGeneral", resourceCulture);
            }
        }
        
        /// <summary>
        ///   フルスクリーン演奏時にカーソルを表示する の類似した文字列を検索します。
        /// </summary>
        public static string OptionGeneralShowCursor {
            get {
                return ResourceManager.GetString("OptionGeneralShowCursor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   設定管理 の類似した文字列を検索します。
        /// </summary>
        public static string OptionManageSettings {
            get {
                return ResourceManager.GetString("OptionManageSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   MIDI の類似した文字列を検索します。
        /// </summary>
        public static string OptionMIDI {
            get {
                return ResourceManager.GetString("OptionMIDI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   MIDI入力デバイス の類似した文字列を検索します。
        /// </summary>
        public static string OptionMIDIIN {
            get {
                return ResourceManager.GetString("OptionMIDIIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   MIDI出力デバイス の類似した文字列を検索します。
        /// </summary>
        public static string OptionMIDIOUT {
            get {
                return ResourceManager.GetString("OptionMIDIOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   設定 の類似した文字列を検索します。
        /// </summary>
        public static string OptionTitle {
            get {
                return ResourceManager.GetString("OptionTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏に失敗しました。 の類似した文字列を検索します。
        /// </summary>
        public static string PlayError {
            get {
                return ResourceManager.GetString("PlayError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏中です。 の類似した文字列を検索します。
        /// </summary>
        public static string PlayingError {
            get {
                return ResourceManager.GetString("PlayingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   追加 の類似した文字列を検索します。
        /// </summary>
        public static string PlayListAdd {
            get {
                return ResourceManager.GetString("PlayListAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   消去 の類似した文字列を検索します。
        /// </summary>
        public static string PlayListClear {
            get {
                return ResourceManager.GetString("PlayListClear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   削除 の類似した文字列を検索します。
        /// </summary>
        public static string PlayListMenuDelete {
            get {
                return ResourceManager.GetString("PlayListMenuDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開く の類似した文字列を検索します。
        /// </summary>
        public static string PlayListMenuOpen {
            get {
                return ResourceManager.GetString("PlayListMenuOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   削除 の類似した文字列を検索します。
        /// </summary>
        public static string PlayListRemove {
            get {
                return ResourceManager.GetString("PlayListRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再生リスト の類似した文字列を検索します。
        /// </summary>
        public static string PlayListTitle {
            get {
                return ResourceManager.GetString("PlayListTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   / の類似した文字列を検索します。
        /// </summary>
        public static string PosSeparate {
            get {
                return ResourceManager.GetString("PosSeparate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ｔ の類似した文字列を検索します。
        /// </summary>
        public static string PosTime {
            get {
                return ResourceManager.GetString("PosTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   検索 の類似した文字列を検索します。
        /// </summary>
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   速度 の類似した文字列を検索します。
        /// </summary>
        public static string Speed {
            get {
                return ResourceManager.GetString("Speed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   停止に失敗しました。 の類似した文字列を検索します。
        /// </summary>
        public static string StopError {
            get {
                return ResourceManager.GetString("StopError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏時、チェックなし＝再生トラック（ミュート不可）／チェックあり＝ミュートトラック（表示不可）です。演奏と同時に録音を行う場合に使います の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipDisplay {
            get {
                return ResourceManager.GetString("ToolTipDisplay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏時、チェックなし＝再生トラック（ミュート可）／チェックあり＝ミュートトラックです。 の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipMute {
            get {
                return ResourceManager.GetString("ToolTipMute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   トラックを名付けします。ダブルクリックすると名付けできます。 の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipName {
            get {
                return ResourceManager.GetString("ToolTipName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   次の曲の演奏を開始します の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipNext {
            get {
                return ResourceManager.GetString("ToolTipNext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏を一時停止(演奏がされています) の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipPause {
            get {
                return ResourceManager.GetString("ToolTipPause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏を開始(演奏されていません) の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipPlay {
            get {
                return ResourceManager.GetString("ToolTipPlay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   前の曲の演奏を開始します の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipPrev {
            get {
                return ResourceManager.GetString("ToolTipPrev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏時、チェックなし＝再生のみ／チェックあり＝録音するです。 の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipRecord {
            get {
                return ResourceManager.GetString("ToolTipRecord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏を停止します の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipStop {
            get {
                return ResourceManager.GetString("ToolTipStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   演奏時、音量調整が可能 の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipTrack {
            get {
                return ResourceManager.GetString("ToolTipTrack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   トラックのズームが可能です。 の類似した文字列を検索します。
        /// </summary>
        public static string ToolTipZoom {
            get {
                return ResourceManager.GetString("ToolTipZoom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音量 の類似した文字列を検索します。
        /// </summary>
        public static string Volume {
            get {
                return ResourceManager.GetString("Volume", resourceCulture);
            }
        }
    }
}
