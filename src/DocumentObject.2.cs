/*
 * Pairs a user control with a DocumentObjectType value.
 */
namespace Dorleno
{
	using System.Windows.Controls;

	public class DocumentObject
	{
		public DocumentObjectType DocumentObjectType;

		public UserControl Document;
	}
}
