namespace Pribetix.Platform.Interface
{
    /// <summary>
    /// 翻译接口: the platform-neutral face of a translator of forms and messages.
    /// </summary>
    /// <typeparam name="TForm">The form whose texts are translated.</typeparam>
    /// <typeparam name="TDialogResult">The button the user pressed in a message box.</typeparam>
    /// <typeparam name="TButtons">The buttons a message box shows.</typeparam>
    /// <typeparam name="TIcon">The icon a message box shows.</typeparam>
    /// <typeparam name="TDefaultButton">The button of a message box that has the focus first.</typeparam>
    /// <typeparam name="TOwner">The window that owns a message box.</typeparam>
    public interface ITranslate<TForm, TDialogResult, TButtons, TIcon, TDefaultButton, TOwner>
    {
        void TranslateForm(string formName, TForm frm);

        void XlateText(string formName, string[] ctrlText);

        string XlateWord(string formName, string word);

        string XlateMessage(string msgCode, string msgAdd);

        TDialogResult ShowMessage(string msgCode);

        TDialogResult ShowMessage(string msgCode, string msgAdd);

        TDialogResult ShowMessage(string msgCode, string msgAdd, string title, TButtons buttonsType);

        TDialogResult ShowMessage(string msgCode, string msgAdd, string title, TButtons buttonsType, TIcon iconType);

        TDialogResult ShowMessage(string msgCode, string msgAdd, string title, TButtons buttonsType, TIcon iconType, TDefaultButton btn);

        TDialogResult ShowMessage(string msgCode, string msgAdd, TButtons buttonsType);

        TDialogResult ShowMessage(string msgCode, string msgAdd, TButtons buttonsType, TIcon iconType);

        TDialogResult ShowMessage(TOwner owner, string msgCode, string msgAdd, TButtons buttonsType, TIcon iconType, TDefaultButton defaultButton);

        TDialogResult ShowMessage(string msgCode, string msgAdd, TButtons buttonsType, TIcon iconType, TDefaultButton defaultButton);
    }
}
