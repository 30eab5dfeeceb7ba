/// <summary>
/// Holds two read-only records tied to a line number: ChannelPosition keeps a channel id, text and
/// optional display type set once at construction, plus a note that can change later, and compares
/// by value. ChannelHeader keeps an id, title and summary with no setters.
/// </summary>
public class ChannelPosition {
	private readonly int? _DisplayType;
	private readonly int _Line;
	private readonly string _Text;
	private readonly string _ChannelId;
	/// <summary>
	/// The only field writable after construction; since Equals compares it, setting it changes
	/// equality.
	/// </summary>
	private string _Note;

	public ChannelPosition(int line, string channelId, string text, int? displayType) {
		_Line = line;
		_ChannelId = channelId;
		_Text = text;
		_DisplayType = displayType;
	}

	public int? DisplayType {
		get {
			return _DisplayType;
		}
	}

	public int Line {
		get {
			return _Line;
		}
	}

	public string ChannelId {
		get {
			return _ChannelId;
		}
	}

	public string Text {
		get {
			return _Text;
		}
	}

	public string Note {
		get {
			return _Note;
		}
		set {
			_Note = value;
		}
	}

	public override bool Equals(object obj) {
		ChannelPosition channelPosition = obj as ChannelPosition;
		if (channelPosition == null) {
			return false;
		}
		// Strings compare by content, and two null DisplayType values count as equal, so only a
		// difference in any of the five values yields false.
		if (channelPosition.Line == Line && channelPosition.ChannelId == ChannelId && channelPosition.DisplayType == DisplayType && channelPosition.Note == Note) {
			return channelPosition.Text == Text;
		}
		return false;
	}
}
public class ChannelHeader {
	private readonly int _Line;
	private readonly string _Title;
	private readonly string _Id;
	private readonly string _Summary;

	public ChannelHeader(string id, string title, string summary, int line) {
		_Id = id;
		_Title = title;
		_Line = line;
		_Summary = summary;
	}

	public int Line {
		get {
			return _Line;
		}
	}

	public string Title {
		get {
			return _Title;
		}
	}

	public string Id {
		get {
			return _Id;
		}
	}

	public string Summary {
		get {
			return _Summary;
		}
	}
}
