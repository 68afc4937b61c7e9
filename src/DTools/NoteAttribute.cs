/*
 * A class-level attribute, repeatable on one class, that stores a note type and its text. Every
 * constructor looks up the template pair for the type: constructors without text take the pair's
 * first string, and those with text put the second string in front of it.
 */
using System;
using System.Collections.Generic;

namespace DTools {

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class NoteAttribute : Attribute {
		
		public enum NoteType { Basic, Update }
		
		/// <summary>
		/// Item1 is the full default text and Item2 is a prefix for caller text; for example,
		/// (NoteType.Update, "x") gives "This component was added in update: x". Both enum values
		/// have entries, so the lookups never miss.
		/// </summary>
		private readonly Dictionary<NoteType, Tuple<string, string>> templates = new Dictionary<NoteType, Tuple<string, string>>() {
			{ NoteType.Basic, new Tuple<string, string>("", "") }, // basic template: no attributes - plain text
			{ NoteType.Update, new Tuple<string, string>("This component was added in update.", "This component was added in update: ") } 
		};
		
		public NoteType type { get; set; }
		public string note { get; set; }
		
		public NoteAttribute() {
			this.type = NoteType.Basic;
			this.note = templates[NoteType.Basic].Item1; // use template-default text
		}
		
		public NoteAttribute(string note) {
			this.type = NoteType.Basic;
			this.note = templates[NoteType.Basic].Item2 + note;
		}
		
		public NoteAttribute(NoteType type) {
			this.type = type;
			this.note = templates[type].Item1; // use template-default text
		}
		
		public NoteAttribute(NoteType type, string note) {
			this.type = type;
			this.note = templates[type].Item2 + note;
		}
	}
}
