using TMPro;

/// <summary>
/// The title field of a Folder, on the folder's canvas.
/// </summary>
public class FolderInputField : TMP_InputField
{
}
