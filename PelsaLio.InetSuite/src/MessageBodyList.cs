/*
 * Keeps the ordered bodies of a MailMessage and ties each body's lifetime to this list. Inserting
 * a body makes this list its owner, and removing or clearing detaches and disposes it. Every
 * change, including a reorder through Move, ends in Update, which forwards to the owning message.
 */
using System;
using System.Collections;

namespace PelsaLio.InetSuite
{

	/// <summary>
	/// Body list object.
	/// This object implements the IList interface.
	/// </summary>
	[System.ComponentModel.ListBindable(System.ComponentModel.BindableSupport.No)]
	public class MessageBodyList : CollectionBase, IDisposable
	{

		internal MailMessage owner;

		internal int IndexOf(MessageBody body)
		{
			return InnerList.IndexOf(body);
		}

		#region IDisposable

		~MessageBodyList()
		{
			Dispose(false);
		}
		
		/// <summary>
		/// Only the explicit Dispose path clears, and so disposes, the bodies; a call from the
		/// finalizer does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				Clear();
			}
		}

		#endregion
		
		#region CollectionBase
		
		/// <summary>
		/// Runs before CollectionBase empties InnerList, so every body can still be reached to be
		/// detached and disposed; Clear raises no per-item remove hooks.
		/// </summary>
		protected override void OnClear()
		{
			base.OnClear();
			foreach (MessageBody body in InnerList) {
				body.SetOwner(null);
				body.Dispose();
			}
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete ();
			Update();
		}

		protected override void OnRemoveComplete(int index, object theValue)
		{
			base.OnRemoveComplete (index, theValue);
			((MessageBody)theValue).SetOwner(null);
			((MessageBody)theValue).Dispose();
			Update();
		}

		protected override void OnInsertComplete(int index, object theValue)
		{
			base.OnInsertComplete (index, theValue);
			((MessageBody)theValue).SetOwner(this);
			Update();
		}

		#endregion

		public MessageBodyList(MailMessage owner)
		{
			this.owner = owner;
		}

		public void Update() {
			Owner.Update();
		}

		public TextBody AddText(String text)
		{
			TextBody newBody = new TextBody();
			// The body is added, and so owned, before its text is assigned.
			Add(newBody);
			newBody.Strings = StringUtils.GetStringArray(text);
			return newBody;
		}

		public TextBody AddHtml(String html)
		{
			TextBody newBody = AddText(html);
			newBody.ContentType = "text/html";
			return newBody;
		}
		
		public MultipartBody AddMultipart()
		{
			MultipartBody newBody = new MultipartBody();
			Add(newBody);
			return newBody;
		}

		public AttachmentBody AddAttachment(String fileName)
		{
			AttachmentBody newBody = new AttachmentBody();
			Add (newBody);
			newBody.FileName = fileName;
			return newBody;
		}

		public ImageBody AddImage(String fileName)
		{
			ImageBody newBody = new ImageBody();
			Add(newBody);
			newBody.FileName = fileName;
			return newBody;
		}
		
		public void Add(MessageBody body)
		{
			List.Add(body);
		}
		
		public void AddRange(MessageBody[] bodies)
		{
			foreach (MessageBody body in bodies) {
				Add(body);
			}
		}

		/// <summary>
		/// Works on InnerList directly, so no insert or remove hook fires and the body is neither
		/// disposed nor re-owned; Update runs once instead. Example: moving index 0 to 2 in [A,B,C]
		/// gives [B,C,A].
		/// </summary>
		public void Move(Int32 curIndex, Int32 newIndex)
		{
			if (curIndex != newIndex) {
				object item = InnerList[curIndex];
				InnerList.RemoveAt(curIndex);
				InnerList.Insert(newIndex, item);
				Update();
			}
		}

		public void CopyTo(MessageBodyList bodies)
		{
			// Clearing the target disposes its current bodies; each added clone then takes the
			// target list as owner.
			bodies.Clear();
			foreach (MessageBody body in this) {
				bodies.Add(body.Clone());
			}
		}

		public void Remove(MessageBody body)
		{
			List.Remove(body);
		}

		public MessageBody this[Int32 index]
		{
			get {
				return (MessageBody)InnerList[index];
			}
		}

		public MailMessage Owner {
			get {
				return this.owner;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
