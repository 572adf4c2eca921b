/*
 * A BindingList that writes its items to a file with BinarySerializer and reads them back with
 * BinaryDeserializer, appending to what it already holds. A file that fails to load is deleted and
 * the list is emptied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace TinyTwitter.Common
{
	public class BindingListBase<T> : BindingList<T>
	{
		public void Serialize(string filename)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				BinarySerializer serializer = new BinarySerializer(stream);
				serializer.Write(this.Items);
				serializer.Close();
			}
		}

		/// <summary>
		/// A missing file throws from the FileStream constructor, outside the try, so it reaches
		/// the caller; only read and add errors are caught here.
		/// </summary>
		public void Deserialize(string filename)
		{
		    bool status = true;
		    
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				if (stream != null)
				{
				    try
				    {
						BinaryDeserializer deserializer = new BinaryDeserializer(stream);
						IList<T> toAdd = deserializer.ReadList<T>();
						foreach (T item in toAdd)
						{
							this.Add(item);
						}
						deserializer.Close();
					}
					catch(Exception ex)
					{
					    this.Clear();
						status = false;
					}
				}
			}
			
			// Runs after the using block has closed the stream, because the file cannot be deleted
			// while it is open.
			if ( !status && File.Exists(filename) )
			{
			    File.Delete(filename);
			}
		}
	}
}
