// Stand-in (in-process replacement) for the generated IO.Swagger client and the notes service.
using System.Collections.Generic;

namespace IO.Swagger.Model;

public enum AnswerRating { Good, Bad }

public enum ReviewPriority { Low, Normal, High, NUMBER_1 = Normal }

public class Desk
{
    public string Id { get; set; }
    public float? CameraPositionX { get; set; }
    public float? CameraPositionY { get; set; }
    public float? CameraOrthograpgicSize { get; set; }
}

public class DeskDTO
{
    public DeskDTO(float? CameraPositionX = default, float? CameraPositionY = default, float? CameraOrthograpgicSize = default) =>
        (this.CameraPositionX, this.CameraPositionY, this.CameraOrthograpgicSize) = (CameraPositionX, CameraPositionY, CameraOrthograpgicSize);
    public float? CameraPositionX { get; set; }
    public float? CameraPositionY { get; set; }
    public float? CameraOrthograpgicSize { get; set; }
}

public class Node
{
    public string Id { get; set; }
    public string NoteId { get; set; }
    public int? X { get; set; }
    public int? Y { get; set; }
    public string Title { get; set; }
    public string LinkedFrom { get; set; }
    public string Parent { get; set; }
    public ReviewPriority ReviewPriority { get; set; }
}

public class NodeDTO
{
    public NodeDTO(int? X = default, int? Y = default, string Title = default, string LinkedFrom = default, string Parent = default) =>
        (this.X, this.Y, this.Title, this.LinkedFrom, this.Parent) = (X, Y, Title, LinkedFrom, Parent);
    public int? X { get; set; }
    public int? Y { get; set; }
    public string Title { get; set; }
    public string LinkedFrom { get; set; }
    public string Parent { get; set; }
}

public class Folder
{
    public string Id { get; set; }
    public int? X { get; set; }
    public int? Y { get; set; }
    public int? SizeX { get; set; }
    public int? SizeY { get; set; }
    public string Title { get; set; }
    public string Parent { get; set; }
    public List<string> Children { get; set; }
}

public class FolderDTO
{
    public FolderDTO(int? X = default, int? Y = default, int? SizeX = default, int? SizeY = default, string Title = default, string Parent = default) =>
        (this.X, this.Y, this.SizeX, this.SizeY, this.Title, this.Parent) = (X, Y, SizeX, SizeY, Title, Parent);
    public int? X { get; set; }
    public int? Y { get; set; }
    public int? SizeX { get; set; }
    public int? SizeY { get; set; }
    public string Title { get; set; }
    public string Parent { get; set; }
    public List<string> Children { get; set; }
}

public class Note
{
    public string Id { get; set; }
    public List<Card> Cards { get; set; }
    public List<Review> Reviews { get; set; }
    public long? CreatedAt { get; set; }
}

public class NoteDTO
{
    public NoteDTO(List<Card> Cards = default, List<Review> Reviews = default) => (this.Cards, this.Reviews) = (Cards, Reviews);
    public List<Card> Cards { get; set; }
    public List<Review> Reviews { get; set; }
}

public class Card
{
    public Card(string Id = default, string Question = default, string Answer = default) =>
        (this.Id, this.Question, this.Answer) = (Id, Question, Answer);
    public string Id { get; set; }
    public string Question { get; set; }
    public string Answer { get; set; }
}

public class Review
{
    public Review(string CardId = default, AnswerRating Rating = default, long? CreatedAt = default) =>
        (this.CardId, this.Rating, this.CreatedAt) = (CardId, Rating, CreatedAt);
    public string CardId { get; set; }
    public AnswerRating Rating { get; set; }
    public long? CreatedAt { get; set; }
}

public class SearchResult
{
    public float? X { get; set; }
    public float? Y { get; set; }
    public float? SizeX { get; set; }
    public float? SizeY { get; set; }
}

public class StringResponse
{
    public string Value { get; set; }
}
