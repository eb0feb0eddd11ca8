/*
 * Wraps the generated desk and note web clients behind one shared instance that the game calls to
 * read and save desk contents. AfterLogin must run first: it authorizes both clients from the
 * stored token and fetches the player's own desk, which every write targets. Writes check myDesk
 * and quietly do nothing while another player's desk is loaded, while reads go through unchecked.
 * Creates copy the server-assigned ids back onto the local objects so later updates and deletes
 * can address them.
 */
using System.Collections.Generic;
using System.Linq;
using IO.Swagger.Api;
using IO.Swagger.Model;
using UnityEngine;

public class SaveManager
{
    /// <summary>
    /// Created once when the class is first used. The constructor is private, so this is the only
    /// instance.
    /// </summary>
    public static readonly SaveManager Instance = new SaveManager();

    private DesksApi desksApi;
    private NotesApi notesApi;
    public Desk userDesk { get; private set; }
    public Desk loadedDesk { get; set; }

    /// <summary>
    /// Both desks must be set before this is read. An id match means the loaded desk is the
    /// player's own and may be written.
    /// </summary>
    public bool myDesk => userDesk.Id == loadedDesk.Id;
    private SaveManager()
    {
        desksApi = new DesksApi(GameModeManager.ApiPath);
        notesApi = new NotesApi(GameModeManager.ApiPath);
    }

    public void AfterLogin()
    {
        AuthorizationManager.Instance.AuthorizeWithTokenFromPrefs(desksApi);
        AuthorizationManager.Instance.AuthorizeWithTokenFromPrefs(notesApi);
        // The desk is looked up by the email saved in player prefs, so that key must be stored
        // before this call.
        userDesk = desksApi.DesksByEmailGet(PlayerPrefs.GetString("email"));
        Debug.Log("Set user desk to: " + userDesk);
    }
    
    public List<IO.Swagger.Model.Node> LoadNodes(string deskId)
    {
        return desksApi.DesksDeskIdNodesGet(deskId);
    }
    
    public List<IO.Swagger.Model.Folder> LoadFolders(string deskId)
    {
        return desksApi.DesksDeskIdFoldersGet(deskId);
    }

    public void Create(Node node)
    {
        if (!myDesk)
            return;
        // Positions are cast to int, which truncates toward zero: 2.7 becomes 2 and -1.5 becomes
        // -1. Links and parents are sent as ids, or null when absent.
        var nodeDto = new NodeDTO(
            (int)node.Position.x,
            (int)node.Position.y,
            node.Title,
            LinkedFrom: node.LinkedFrom == null ? null : node.LinkedFrom.id,
            Parent: node.folder == null ? null : node.folder.id 
            );
        
        var result = desksApi.DesksDeskIdNodesPost(userDesk.Id, nodeDto);

        // The new node and its note take their ids from the server response. Update and DeleteNode
        // address the node by this id.
        node.id = result.Id;
        node.noteId = result.NoteId;
    }
    
    public void Create(Folder folder)
    {
        if (!myDesk)
            return;
        var folderDto = new FolderDTO(
            (int)folder.Position.x,
            (int)folder.Position.y,
            (int)folder.Size.x,
            (int)folder.Size.y,
            folder.Title,
            Parent: folder.folder == null ? null : folder.folder.id
            );
        // The folder's children are sent as a list of ids taken from its items.
        folderDto.Children = new List<string>(folder.items.Select(item => item.id));

        var result = desksApi.DesksDeskIdFoldersPost(userDesk.Id, folderDto);
        
        folder.id = result.Id;
    }

    public void Update(Node node)
    {
        if (!myDesk)
            return;
        var nodeDto = new NodeDTO(
            (int)node.Position.x,
            (int)node.Position.y,
            node.Title,
            LinkedFrom: node.LinkedFrom == null ? null : node.LinkedFrom.id,
            Parent: node.folder == null ? null : node.folder.id 
        );
        
        desksApi.DesksDeskIdNodesIdPut(userDesk.Id, node.id, nodeDto);
    }
    
    public void Update(Folder folder)
    {
        if (!myDesk)
            return;
        var folderDto = new FolderDTO(
            (int)folder.Position.x,
            (int)folder.Position.y,
            (int)folder.Size.x,
            (int)folder.Size.y,
            folder.Title,
            Parent: folder.folder == null ? null : folder.folder.id
        );          
        folderDto.Children = new List<string>(folder.items.Select(item => item.id));

        desksApi.DesksDeskIdFoldersIdPut(userDesk.Id, folder.id, folderDto);
    }

    /// <summary>
    /// Dispatches on the runtime type. An item that is neither Folder nor Node is ignored.
    /// </summary>
    public void Update(DeskItem item)
    {
        if (item is Folder)
            Update((Folder)item);
        if (item is Node)
            Update((Node)item);
    }
    
    public void UpdateCamera(float positionX, float positionY, float size)
    {
        if (!myDesk)
            return;
        Debug.Log("Updated camera to: " + positionX + " " + positionY + " " + size);
        desksApi.DesksDeskIdPut(userDesk.Id, new DeskDTO(positionX, positionY, size));
        // Re-reads the desk after saving so userDesk holds the stored camera values.
        userDesk = desksApi.DesksDeskIdGet(userDesk.Id);
    }
    
    public void DeleteNode(string id)
    {
        if (!myDesk)
            return;
        desksApi.DesksDeskIdNodesIdDelete(userDesk.Id, id);
    }
    
    public void DeleteFolder(string id)
    {
        if (!myDesk)
            return;
        desksApi.DesksDeskIdFoldersIdDelete(userDesk.Id, id);
    }

    public IO.Swagger.Model.Note GetNote(string id)
    {
        return notesApi.NotesIdGet(id);
    }

    public void UpdateNote(IO.Swagger.Model.Note note)
    {
        if (!myDesk)
            return;
        var noteDto = new NoteDTO(note.Cards, note.Reviews);
        // Saves under the player's own desk id, even though the note was fetched by its id alone.
        desksApi.DesksDeskIdNotesIdPut(userDesk.Id, note.Id, noteDto);
    }

    public Desk GetRandomDesk()
    {
        return desksApi.DesksRandomDeskGet();
    }
    
    /// <summary>
    /// Uses the player's desk id and runs without the myDesk check.
    /// </summary>
    public IO.Swagger.Model.Node GetReviewNextNode(Node node)
    {
        return desksApi.DesksDeskIdNodesNodeIdReviewNextGet(userDesk.Id, node.id);
    }

    public Desk GetByEmail(string email)
    {
        return desksApi.DesksByEmailGet(email);
    }

    public SearchResult Search(string searchTerm)
    {
        // Searches the loaded desk, which may belong to another player, rather than userDesk.
        return desksApi.DesksDeskIdSearchGet(loadedDesk.Id, searchTerm);
    }
}
