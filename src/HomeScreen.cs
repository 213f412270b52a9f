/// <summary>
/// Home screen whose only job is showing a given location description.
/// </summary>
public class HomeScreen : UIScreen
{
    [UnityEngine.SerializeField]
    private UILabel _descriptionLabel;

    public void SetLocationDescription(string description)
    {
        _descriptionLabel.text = description;
    }

}
