using UnityEngine;

/// <summary>
/// The parental gate's view: a sum that a grown-up adds up and a small child can't, three answer buttons in
/// random order with one right answer, and a close button. It answers the gate service once and goes away.
/// </summary>
public class MgParentalGateView : MonoBehaviour
{
    public const string prefabPath = "UI/ParentalGate";

    int _rightAnswer;

    void Awake()
    {
        int first = Random.Range(2, 10);
        int second = Random.Range(2, 10);
        _rightAnswer = first + second;
        gameObject.FindChild("question").GetComponent<TextMesh>().text = first + " + " + second + " = ?";

        // The right sum and two wrong ones near it, shuffled over the buttons.
        int[] numbers = { _rightAnswer, _rightAnswer + Random.Range(1, 4), _rightAnswer - Random.Range(1, 4) };
        for (int i = numbers.Length - 1; i > 0; --i)
        {
            int j = Random.Range(0, i + 1);
            int number = numbers[i];
            numbers[i] = numbers[j];
            numbers[j] = number;
        }

        MgParentalGateAnswerButton[] buttons = GetComponentsInChildren<MgParentalGateAnswerButton>();
        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].number = numbers[i];
            buttons[i].GetComponent<TextMesh>().text = numbers[i].ToString();
        }
    }

    public bool IsRightAnswer(int number)
    {
        return number == _rightAnswer;
    }

    public void Answer(bool passed)
    {
        Destroy(gameObject);
        AppState.instance.parentalGateSvc.Answer(passed);
    }
}

/// <summary>
/// An answer button of the parental gate's view, showing the number the view gave it.
/// </summary>
public class MgParentalGateAnswerButton : ButtonWidget
{
    public int number;

    protected override void DoTouch()
    {
        MgParentalGateView view = transform.parent.GetComponent<MgParentalGateView>();
        view.Answer(view.IsRightAnswer(number));
    }
}

/// <summary>
/// The close button of the parental gate's view: it refuses.
/// </summary>
public class MgParentalGateCloseButton : ButtonWidget
{
    protected override void DoTouch()
    {
        transform.parent.GetComponent<MgParentalGateView>().Answer(false);
    }
}
