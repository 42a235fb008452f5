/*
 * Window base class that remembers each window's size, position and state in an XML file under the
 * user's application data folder, one file per concrete window type. On closing, it writes the
 * bounds into a Form element and carries over every other element in the file. LoadWindowState
 * reads the bounds back. When no file exists, it falls back to a default rectangle or to centering
 * the window. The same file also stores named settings, kept either as an element's text or as an
 * element's attributes, through the public load and save methods.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;


namespace US.Todo
{
	public class WindowBase : Window
	{
		/// <summary>
		/// Bounds to use when no saved file exists; ignored unless both width and height are
		/// positive.
		/// </summary>
		protected Rectangle? defaultRect = null;

		/// <summary>
		/// Parsed contents of the saved file: the last window state and the last normal-state
		/// bounds.
		/// </summary>
		private class SerializationState
		{
			public WindowState windowState;
			public Rect r;

			private SerializationState( WindowState windowState, Rect r )
			{
				this.windowState = windowState;
				this.r = r;
			}

			public static SerializationState CreateInstance( TextReader tr )
			{
				// Stays null unless all four bound attributes are present.
				Rect r = null;

				XmlDocument doc = new XmlDocument();
				doc.Load( tr );

				// A file without the expected root or Form element gives null rather than a
				// partial state.
				XmlNode root = doc.SelectSingleNode( "/SerializationState" );
				if( root == null )
				{
					return null;
				}
				XmlNode formNode = doc.SelectSingleNode( "/SerializationState/Form" );
				if( formNode == null )
				{
					return null;
				}

				WindowState windowState = (WindowState)Enum.Parse( typeof( WindowState ), formNode.Attributes["WindowState"].Value );

				if( formNode.Attributes["Left"] != null
					&& formNode.Attributes["Top"] != null
					&& formNode.Attributes["Width"] != null
					&& formNode.Attributes["Height"] != null )
				{
					r = new Rect();
					r.Left = Convert.ToDouble( formNode.Attributes["Left"].Value );
					r.Top = Convert.ToDouble( formNode.Attributes["Top"].Value );
					r.Width = Convert.ToDouble( formNode.Attributes["Width"].Value );
					r.Height = Convert.ToDouble( formNode.Attributes["Height"].Value );
				}

				return new SerializationState( windowState, r );
			}
		}

		/// <summary>
		/// A reference type of its own, so that missing bounds can be represented as null.
		/// </summary>
		private class Rect
		{
			public double Left;
			public double Top;
			public double Width;
			public double Height;
		}

		public WindowBase()
		{
		}

		protected virtual void Window_Closing( object sender, CancelEventArgs e )
		{
			SaveWindowState();
		}

		private void SaveWindowState()
		{
			try
			{
				// Fixed-size windows keep no state, and a minimized window is not saved.
				if( ResizeMode == ResizeMode.NoResize )
				{
					return;
				}
				if( WindowState == WindowState.Minimized )
				{
					return;
				}

				SerializationState state = null;
				XmlDocument settings = new XmlDocument();
				try
				{
					// The old file is read for two things: the last normal-state bounds and any
					// extra setting elements to carry forward. A file that cannot be read or
					// parsed is ignored and then rewritten.
					if( File.Exists( SerializeFileName ) )
					{
						settings.Load( SerializeFileName );
						using( TextReader rd = File.OpenText( SerializeFileName ) )
						{
							state = SerializationState.CreateInstance( rd );
						}
					}
				}
				catch( Exception ex )
				{
				}

				// Example: with no earlier bounds and a window closing maximized, all four bounds
				// are written as zero. LoadWindowState then finds no positive size and applies
				// nothing.
				Rect r = state != null ? state.r : null;

				if( r == null )
				{
					r = new Rect();
				}

				// CreateText truncates the file, which is why the previous contents were loaded
				// into memory first.
				using( XmlTextWriter tw = new XmlTextWriter( File.CreateText( SerializeFileName ) ) )
				{
					tw.Formatting = Formatting.Indented;

					tw.WriteStartElement( "SerializationState" );
					tw.WriteStartElement( "Form" );

					tw.WriteAttributeString( "WindowState", WindowState.ToString() );

					// Normalized object stores location information if the window is restored, 
					// otheriwse the location info will remain with the previous normalized form state.
					if( WindowState == WindowState.Normal )
					{
						r.Left = Left;
						r.Top = Top;
						r.Width = Width;
						r.Height = Height;
					}
					tw.WriteAttributeString( "Left", r.Left.ToString() );
					tw.WriteAttributeString( "Top", r.Top.ToString() );
					tw.WriteAttributeString( "Width", r.Width.ToString() );
					tw.WriteAttributeString( "Height", r.Height.ToString() );

					tw.WriteEndElement();

					// Keep the settings that SaveSetting and SaveSettings stored beside the form.
					foreach( XmlNode node in settings.SelectNodes( "/SerializationState/*[name() != 'Form']" ) )
					{
						node.WriteTo( tw );
					}
					tw.WriteEndElement();
				}
			}
			catch( Exception ex )
			{
			}
		}

		/// <summary>
		/// Called by subclasses, not by this class. The startup-location values set here matter
		/// only if it runs before the window is shown.
		/// </summary>
		protected void LoadWindowState()
		{
			try
			{
				if( ResizeMode == ResizeMode.NoResize )
				{
					return;
				}

				if( !File.Exists( SerializeFileName ) )
				{
					// No file yet: use defaultRect when it has a positive size; otherwise center
					// on the screen, or on the owner when there is one.
					if( this.defaultRect != null
						&& this.defaultRect.Value.Size.Width > 0
						&& this.defaultRect.Value.Size.Height > 0 )
					{
						WindowStartupLocation = WindowStartupLocation.Manual;
						Left = this.defaultRect.Value.X;
						Top = this.defaultRect.Value.Y;
						Width = this.defaultRect.Value.Size.Width;
						Height = this.defaultRect.Value.Size.Height;
					}
					else if( Owner == null )
					{
						WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
					}
					else
					{
						WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
					}

					return;
				}

				using( TextReader tr = File.OpenText( SerializeFileName ) )
				{
					SerializationState state = SerializationState.CreateInstance( tr );
					if( state == null ) return;

					// Example: a file saved as Maximized leaves the window's position and size as
					// they are and then maximizes it. A saved Minimized state is never reapplied.
					if( state.r.Width > 0 && state.r.Height > 0 )
					{
						// Move & resize first.
						if( state.windowState != WindowState.Maximized && state.r != null )
						{
							Left = state.r.Left;
							Top = state.r.Top;
							Width = state.r.Width;
							Height = state.r.Height;
						}

						if( state.windowState != WindowState.Minimized )
						{
							WindowState = state.windowState;
						}
					}
				}
			}
			catch( Exception ex )
			{
			}
		}

		/// <summary>
		/// Returns the text of the named child of the root element, or null when the file or
		/// element is missing or loading fails. The name goes straight into the XPath, so it must
		/// be a valid path step.
		/// </summary>
		public string LoadSetting( string name )
		{
			try
			{
				using( TextReader tr = File.OpenText( SerializeFileName ) )
				{
					XmlDocument doc = new XmlDocument();
					doc.Load( tr );

					XmlNode node = doc.SelectSingleNode( "/SerializationState/" + name );
					if( node == null )
					{
						return null;
					}

					return node.InnerText;
				}
			}
			catch( Exception ex )
			{
				return null;
			}
		}

		/// <summary>
		/// Writes a text setting, first creating the file with an empty root if needed. An existing
		/// element has its text replaced; otherwise a new element is appended.
		/// </summary>
		public void SaveSetting( string name, string value )
		{
			try
			{
				CreateFile();

				using( TextReader tr = File.OpenText( SerializeFileName ) )
				{
					XmlDocument doc = new XmlDocument();
					doc.Load( tr );

					XmlNode root = doc.SelectSingleNode( "/SerializationState" );
					if( root == null ) return;

					XmlNode node = doc.SelectSingleNode( "/SerializationState/" + name );
					if( node != null )
					{
						node.InnerText = value;
					}
					else
					{
						node = doc.CreateNode( XmlNodeType.Element, name, String.Empty );
						node.InnerText = value;
						root.AppendChild( node );
					}

					// The reader is closed before saving because it still holds the same file
					// open.
					tr.Close();
					doc.Save( SerializeFileName );
				}
			}
			catch( Exception ex )
			{
			}
		}
		/// <summary>
		/// Returns the named element's attributes as a dictionary, or null when the element or the
		/// file is missing.
		/// </summary>
		public Dictionary<string, string> LoadSettings( string name )
		{
			try
			{
				Dictionary<string, string> attributes = new Dictionary<string, string>();

				using( TextReader tr = File.OpenText( SerializeFileName ) )
				{
					XmlDocument doc = new XmlDocument();
					doc.Load( tr );

					XmlNode node = doc.SelectSingleNode( "/SerializationState/" + name );
					if( node == null )
					{
						return null;
					}

					foreach( XmlAttribute att in node.Attributes )
					{
						attributes.Add( att.Name, att.Value );
					}

					return attributes;
				}
			}
			catch( Exception ex )
			{
				return null;
			}
		}
		public void SaveSettings( string name, Dictionary<string, string> attributes )
		{
			try
			{
				CreateFile();

				using( TextReader tr = File.OpenText( SerializeFileName ) )
				{
					XmlDocument doc = new XmlDocument();
					doc.Load( tr );

					XmlNode root = doc.SelectSingleNode( "/SerializationState" );
					if( root == null ) return;

					XmlNode node = doc.SelectSingleNode( "/SerializationState/" + name );
					if( node != null )
					{
						// Existing attributes are removed first, so afterwards the element holds
						// exactly the given pairs.
						node.Attributes.RemoveAll();
					}
					else
					{
						node = doc.CreateNode( XmlNodeType.Element, name, String.Empty );
						root.AppendChild( node );
					}

					foreach( KeyValuePair<string, string> kv in attributes )
					{
						XmlAttribute att = doc.CreateAttribute( kv.Key );
						att.Value = kv.Value;
						node.Attributes.Append( att );
					}

					tr.Close();
					doc.Save( SerializeFileName );
				}
			}
			catch( Exception ex )
			{
			}
		}

		private string SerializeFileName
		{
			get
			{
				// Named after the runtime type, so each derived window class gets its own file.
				return String.Format( "{0}\\{1}.xml", USPath.UserApplicationDataPath, GetType().Name );
			}
		}

		private void WriteXmlElement( XmlTextWriter tw, string key, string val )
		{
			tw.WriteStartElement( key );
			tw.WriteString( val );
			tw.WriteEndElement();
		}

		/// <summary>
		/// Writes an empty SerializationState root so that the setting methods always find a root
		/// to load.
		/// </summary>
		private void CreateFile()
		{
			if( !File.Exists( SerializeFileName ) )
			{
				using( XmlTextWriter tw = new XmlTextWriter( File.CreateText( SerializeFileName ) ) )
				{
					tw.Formatting = Formatting.Indented;
					tw.WriteStartElement( "SerializationState" );
					tw.WriteEndElement();
				}
			}
		}
	}
}
