using System;

namespace IxsaVanWPF {
/// <summary>
/// What the window does for its view model: messages, questions and the cursor.
/// </summary>
public interface IViewServices {
    void ShowError (Exception ex);
    void ShowInfo (string mensagem);
    bool Confirm (string pergunta);
    void ShowWaitCursor ();
    void ShowDefaultCursor ();
}
}
