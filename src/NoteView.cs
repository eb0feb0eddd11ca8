/*
 * Drives a note screen built with UI Toolkit, with an editable title, a card list for writing
 * questions and answers, and a review pane that steps through cards and records Good or Bad
 * ratings. Load saves the camera position and size, frames the note, fetches it from SaveManager
 * and enters either the edit state or the review state through FSM. Unload ends the current state
 * and restores the camera. Both states show their panels on start and hide them and call Save on
 * end, and the edit-mode toggle switches between them. Awake must run before Load, because Load
 * uses the queried elements and the state handlers wired there.
 */
using IO.Swagger.Model;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

public class NoteView : MonoBehaviour
{
    [SerializeField] private VisualTreeAsset cardListItemAsset;
    [SerializeField] private UIDocument uiDocument;
    private VisualElement root, editMode, reviewMode, answerRating;
    private ScrollView scrollView;
    private ListView listView;
    private Node loadedNode;
    private Note loadedNote;
    private TextField title;
    private Label pathLabel, dateLabel;

    private CultureInfo ci = new CultureInfo("en-US");

    [SerializeField] private ReviewBoxes reviewBoxes;
    [SerializeField] private float cameraSize;
    private float cameraXBeforeLoad, cameraYBeforeLoad, cameraSizeBeforeLoad;
    private Camera camera;
    private Label reviewQuestion, reviewAnswer;
    private Toggle editModeToggle;

    /// <summary>
    /// Number of steps taken back with the previous button that later ratings should use up instead
    /// of recording a second review.
    /// </summary>
    private int rewindAmount;
    /// <summary>
    /// Index of the card shown in review mode.
    /// </summary>
    private int questionCounter;
    private State currentState;
    private State reviewState = new State("review state");
    private State editState = new State("edit state");

    private void AddCard()
    {
        // Appends a blank card with a null id, which becomes the trailing empty row of the list.
        loadedNote.Cards.Add(new Card(null, "", ""));
        listView.itemsSource = loadedNote.Cards;
        listView.RefreshItems();
    }

    public void Awake()
    {
        camera = Camera.main;

        root = uiDocument.rootVisualElement.Q<VisualElement>("note");
        title = root.Q<TextField>("title");
        listView = root.Q<ListView>("cards-list");
        listView.selectionType = SelectionType.Single;
        root.Q<Button>("close").clicked += () =>
        {
            Debug.Log("Note close button clicked");
            GameModeManager.Instance.TransitionToDeskView();
        };

        listView.virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight;

        listView.makeItem = () =>
        {
            var listItem = cardListItemAsset.Instantiate();
            // Placeholder index only; bindItem overwrites userData with the real card index each
            // time the element is bound.
            listItem.userData = loadedNote.Cards.Count;

            var editQuestion = listItem.Q<TextField>("edit-question");
            var editAnswer = listItem.Q<TextField>("edit-answer");

            editQuestion.RegisterValueChangedCallback(evt =>
            {
                // The index is read from userData because a virtualized element is reused for
                // different cards.
                var i = (int)listItem.userData;
                loadedNote.Cards[i].Question = evt.newValue;
                editQuestion.SetValueWithoutNotify(evt.newValue);
                // Typing into the last card appends another blank one, so the list always ends
                // with an empty row to type into.
                if (i == loadedNote.Cards.Count - 1) AddCard();
            });
            
            editAnswer.RegisterValueChangedCallback(evt =>
            {
                var i = (int)listItem.userData;
                loadedNote.Cards[i].Answer = evt.newValue;
                editAnswer.SetValueWithoutNotify(evt.newValue);
                if (i == loadedNote.Cards.Count - 1) AddCard();
            });

            listItem.Q<Button>("edit-delete").RegisterCallback<ClickEvent>((ev) =>
            {
                var i = (int)listItem.userData;
                // Deleting the last card is ignored, so the trailing blank row is never removed.
                if (i != loadedNote.Cards.Count - 1)
                {
                    loadedNote.Cards.RemoveAt(i);
                    listView.RefreshItems();
                }
                Debug.Log("Cards.count: " + loadedNote.Cards.Count);
            });

            return listItem;
        };

        // Evoke "stamp" mechanism with pre-allocated "white items" during bind hooks
        listView.bindItem = (element, index) =>
        {
            element.Q<TextField>("edit-question").SetValueWithoutNotify(loadedNote.Cards[index].Question);
            element.Q<TextField>("edit-answer").SetValueWithoutNotify(loadedNote.Cards[index].Answer);
            element.userData = index;
        };

        listView.reorderMode = ListViewReorderMode.Animated;

        scrollView = listView.Q<ScrollView>();
        scrollView.verticalScrollerVisibility = ScrollerVisibility.AlwaysVisible;

        // scrollwheel fills whole item--not so nice to prevent c&p cursor drags. to alleviate, deactivated "fill items view" 
        scrollView.RegisterCallback<WheelEvent>(evt =>
        {
            // Each wheel unit scrolls 100 pixels, and stopping propagation keeps the event from
            // reaching other handlers as well.
            scrollView.scrollOffset = new Vector2(0, scrollView.scrollOffset.y + 100*evt.delta.y);
            evt.StopPropagation();
        });
        scrollView.scrollDecelerationRate = 1f;
        scrollView.elasticity = 1f;

        pathLabel = root.Q<Label>("path");
        dateLabel = root.Q<Label>("date");

        editMode = root.Q<VisualElement>("edit-mode");
        reviewMode = root.Q<VisualElement>("review-mode");
        answerRating = root.Q<VisualElement>("answer-rating");
        var like = root.Q<Button>("like");
        var dislike = root.Q<Button>("dislike");
        reviewQuestion = root.Q<Label>("review-question");
        reviewAnswer = root.Q<Label>("review-answer");
        var answerContainer = root.Q<VisualElement>("answer-container");

        // The answer stays invisible and appears only while the pointer is over its container.
        reviewAnswer.style.opacity = 0.0f;
        answerContainer.RegisterCallback<MouseOverEvent>(type =>
        {
            reviewAnswer.style.opacity = 1.0f;
        });
        answerContainer.RegisterCallback<MouseOutEvent>(type =>
        {
            reviewAnswer.style.opacity = 0.0f;
        });

        // Ratings on the final index are dropped because that index is the trailing blank card.
        // While rewindAmount is positive, a rating just uses up one rewind. For example, rating
        // cards 0 and 1 and then pressing previous twice gives 2, so rating cards 0 and 1 again
        // records nothing and the rating of card 2 is recorded.
        void Rate(AnswerRating rating)
        {
            if (questionCounter != loadedNote.Cards.Count - 1)
            {
                if (rewindAmount > 0)
                {
                    rewindAmount--;
                }
                else
                {
                    loadedNote.Reviews.Add(
                    new Review(
                        loadedNote.Cards[questionCounter].Id, 
                        rating, 
                        DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
                    reviewBoxes.Drop();
                    Debug.Log(string.Format(
                        "Rated card {0} at {1} with {2}",
                        loadedNote.Cards[questionCounter].Id,
                        questionCounter,
                        rating));
                }
            }
        }

        // Clamps the counter to the range from 0 to Count-1. Going below zero returns early, so
        // the same card stays shown. Reaching Count-1, the blank card, hides the review pane: with
        // 3 cards, moving from 1 to 2 hides it.
        void ChangeCard(int increment)
        {
            questionCounter += increment;
            if (questionCounter < 0)
            {
                questionCounter = 0;
                return;
            }
            else if (questionCounter >= (loadedNote.Cards.Count - 1))
            {
                questionCounter = loadedNote.Cards.Count - 1;
                reviewMode.style.display = DisplayStyle.None;
                Debug.Log("Last card. Card view hidden.");
                return;
            }
            Debug.Log(string.Format(
                "Showing card {0}",
                questionCounter));
            reviewMode.style.display = DisplayStyle.Flex;
            reviewQuestion.text = loadedNote.Cards[questionCounter].Question;
            reviewAnswer.text = loadedNote.Cards[questionCounter].Answer;
        }

        // buttons for modes
        root.Q<Button>("previous").clicked += () =>
        {
            // The counter is compared before and after the step to tell whether the card actually
            // moved back.
            var counterBefore = questionCounter;
            ChangeCard(-1);
            // Counted only when the card really stepped back, so previous on the first card does
            // not make the next rating be skipped.
            if (questionCounter < counterBefore)
                rewindAmount++;
        };
        like.clicked += () =>
        {
            Rate(AnswerRating.Good);
            ChangeCard(1);
        };
        dislike.clicked += () =>
        {
            Rate(AnswerRating.Bad);
            ChangeCard(1);
        };

        editMode.style.display = DisplayStyle.None;
        reviewMode.style.display = DisplayStyle.None;
        answerRating.style.display = DisplayStyle.None;

        editState.OnStart += () =>
        {
            editMode.style.display = DisplayStyle.Flex;
            // Binds the list to the note's cards, adding a blank card first if there are none, so
            // there is always a row to edit.
            listView.itemsSource = loadedNote.Cards;
            if (loadedNote.Cards.Count == 0)
            {
                AddCard();
            }
            listView.Rebuild(); // the items are sometimes inactive/invisible for editing without this
            // SetValueWithoutNotify keeps the toggle in step without firing its own transition
            // callback again.
            editModeToggle.SetValueWithoutNotify(true);
        };
        editState.OnEnd += () =>
        {
            editMode.style.display = DisplayStyle.None;
            Save();
        };

        reviewState.OnStart += () =>
        {
            // Re-fetches the note from SaveManager, replacing the in-memory instance, and then
            // restarts the review at the first card with no pending rewinds.
            loadedNote = SaveManager.Instance.GetNote(loadedNode.noteId);
            reviewBoxes.Load(loadedNote, loadPast: true);
            reviewMode.style.display = DisplayStyle.Flex;
            answerRating.style.display = DisplayStyle.Flex;
            questionCounter = 0;
            rewindAmount = 0;
            // Shows card 0, or hides the pane straight away when card 0 is the trailing blank.
            ChangeCard(0);
            editModeToggle.SetValueWithoutNotify(false);
        };
        reviewState.OnEnd += () =>
        {
            reviewMode.style.display = DisplayStyle.None;
            answerRating.style.display = DisplayStyle.None;
            reviewBoxes.Unload();
            Save();
        };

        editModeToggle = root.Q<Toggle>("edit-mode-toggle");
        editModeToggle.RegisterValueChangedCallback(evt =>
        {
            if (evt.newValue)
            {
                FSM.TransitionFromTo(ref currentState, editState);
            } 
            else
            {
                // Switching to review happens only on one's own desk; otherwise unchecking the
                // toggle leaves the edit state running.
                if (SaveManager.Instance.myDesk) 
                    FSM.TransitionFromTo(ref currentState, reviewState);
            }
        });
    }

    public void Load(Node node)
    {
        Debug.Log("Loading node " + node.id);
        // The camera is stored so Unload can put it back.
        cameraXBeforeLoad = camera.transform.position.x;
        cameraYBeforeLoad = camera.transform.position.y;
        cameraSizeBeforeLoad = camera.orthographicSize;

        camera.transform.position = new Vector3(0, 0, -10);
        camera.orthographicSize = cameraSize;


        loadedNode = node;
        loadedNote = SaveManager.Instance.GetNote(node.noteId);
        title.value = loadedNode.Title;
        pathLabel.text = ConstructPath(loadedNode.folder);
        DateTimeOffset date = DateTimeOffset.FromUnixTimeSeconds((long)loadedNote.CreatedAt);
        // The en-US "M" pattern gives the month and day, followed here by a comma and the
        // four-digit year.
        dateLabel.text = date.ToString("M", ci) + ", " +   date.ToString("yyyy", ci);

        // A note counts as empty when it has no cards or only one card with an empty question.
        var loadedNoteIsEmpty = (loadedNote.Cards.Count == 0 || 
            (loadedNote.Cards.Count == 1 && loadedNote.Cards[0].Question == ""));

        // The edit state is used whenever the desk is not one's own, or when the note is empty.
        var editing = !SaveManager.Instance.myDesk || loadedNoteIsEmpty;

        // The title is focused only for an empty note on one's own desk.
        if (editing && SaveManager.Instance.myDesk) title.Focus();

        Debug.Log("Loaded note " + loadedNote.Id + " with " + loadedNote.Cards.Count + " cards" + 
            (editing?" in edit mode":"in review mode"));

        FSM.TransitionFromTo(ref currentState, editing ? editState : reviewState);
    }

    public void Save()
    {
        // Nothing is written when the desk is not one's own.
        if (!SaveManager.Instance.myDesk)
            return;

        // The priority is reset in memory, but the node is only sent to SaveManager.Update when
        // the title changed; the note itself is always written.
        loadedNode.ReviewPriority = ReviewPriority.Normal;
        // update node on save, but not so often that performance becomes an issue?
        if (loadedNode.Title != title.value)
        {
            loadedNode.Title = title.value;
            SaveManager.Instance.Update(loadedNode);
        }
        SaveManager.Instance.UpdateNote(loadedNote);
        Debug.Log("Saved note " + loadedNote.Id + " with " + loadedNote.Cards.Count + " cards");
    }

    public void Unload()
    {
        // Ending the state runs its OnEnd handler, which calls Save, so this must happen before
        // loadedNode and loadedNote are cleared.
        FSM.TransitionFromTo(ref currentState, null);
        loadedNode = null;
        loadedNote = null;
        camera.orthographicSize = cameraSizeBeforeLoad;
        camera.transform.position = new Vector3(cameraXBeforeLoad, cameraYBeforeLoad, camera.transform.position.z);
    }

    /// <summary>
    /// Walks up the parent chain and puts " / " before each title, so folder B inside root folder A
    /// gives " / A / B", and a null folder gives an empty string.
    /// </summary>
    private string ConstructPath(Folder folder)
    {
        if (folder == null)
            return "";

        return ConstructPath(folder.folder) + " / " + folder.Title;
    }
}
