/*
 * Keeps public copies of the five PT_Model fields in step with whatever model is attached. When
 * the model is replaced, it unsubscribes from the old one, copies the new one's values and
 * subscribes to its change events. The Set methods write only to the model, so the public fields
 * change only when the model raises an event; the name handler also writes the player's name tag.
 */
using Normal.Realtime;

/// <summary>
/// The player's synced state: mirrors PT_Model into public fields and writes changes back to it.
/// </summary>
public class PT_Script : RealtimeComponent<PT_Model>
{
    public string _playername;
    public float _xvelocity;
    public float _zvelocity;
    public bool _isknocked;
    public int _playermovemode;

    /// <summary>
    /// Runs on every model swap, including the first, when previousModel is null; without the
    /// unsubscribe, an old model would keep writing into these fields.
    /// </summary>
    protected override void OnRealtimeModelReplaced(PT_Model previousModel, PT_Model currentModel) {
        if (previousModel != null) {
            previousModel.playernameDidChange -= PlayernameDidChange;
            previousModel.xvelocityDidChange -= XvelocityDidChange;
            previousModel.zvelocityDidChange -= ZvelocityDidChange;
            previousModel.isknockedDidChange -= IsknockedDidChange;
            previousModel.playermovemodeDidChange -= PlayermovemodeDidChange;
        }
        if (currentModel != null) {
            _playername = currentModel.playername;
            _xvelocity = currentModel.xvelocity;
            _zvelocity = currentModel.zvelocity;
            _isknocked = currentModel.isknocked;
            _playermovemode = currentModel.playermovemode;
            currentModel.playernameDidChange += PlayernameDidChange;
            currentModel.xvelocityDidChange += XvelocityDidChange;
            currentModel.zvelocityDidChange += ZvelocityDidChange;
            currentModel.isknockedDidChange += IsknockedDidChange;
            currentModel.playermovemodeDidChange += PlayermovemodeDidChange;
        }
    }

    /// <summary>
    /// The name also goes to the name tag, so remote copies show the owner's name.
    /// </summary>
    private void PlayernameDidChange(PT_Model model, string value) {
        _playername = value;
        // Needs a PlayerController with a name tag on the same object, or this line throws.
        GetComponent<PlayerController>().playernametag.text = value;
    }

    private void XvelocityDidChange(PT_Model model, float value) {
        _xvelocity = value;
    }

    private void ZvelocityDidChange(PT_Model model, float value) {
        _zvelocity = value;
    }

    private void IsknockedDidChange(PT_Model model, bool value) {
        _isknocked = value;
    }

    private void PlayermovemodeDidChange(PT_Model model, int value) {
        _playermovemode = value;
    }

    public void SetPlayername(string playername) {
        // Only the model is written; _playername follows when the model raises its change event.
        model.playername = playername;
    }

    public void SetVelocityX(float xvelocity) {
        model.xvelocity = xvelocity;
    }

    public void SetVelocityZ(float zvelocity) {
        model.zvelocity = zvelocity;
    }

    public void SetPlayermovemode(int playermovemode) {
        model.playermovemode = playermovemode;
    }
}
