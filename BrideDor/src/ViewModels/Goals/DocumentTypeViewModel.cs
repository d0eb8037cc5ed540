/*
 * Presents a DocumentTypeModel to the goals views: the id and names pass through, and Style turns
 * the model's style string into a WritingStyleShared through EnumUtils each time it is read. The
 * constructor refuses a null model, so no member needs a null check on Model. Two instances are
 * equal, and hash alike, when their models are.
 */
using GalaSoft.MvvmLight;
using System;
using PRITENOServiceShared;
using TelroRia.SDK.Model;

namespace BrideDor.ViewModels.Goals
{
    public class DocumentTypeViewModel : ObservableObject, IEquatable<DocumentTypeViewModel>
    {
        public DocumentTypeViewModel(DocumentTypeModel model)
        {
            Model = model ?? throw new ArgumentNullException("model");
        }

        public long? Id => Model.Id;
        public string DisplayName => Model.DisplayName;
        public string CategoryDisplayName => Model.CategoryDisplayName;
        public WritingStyleShared? Style => MelmeFen.Utils.EnumUtils<WritingStyleShared>.TryParse(Model.StyleString);

        public DocumentTypeModel Model { get; }

        public bool Equals(DocumentTypeViewModel other)
        {
            return (other != null) && Model.Equals(other.Model);
        }

        public override bool Equals(Object obj)
        {
            return Equals(obj as DocumentTypeViewModel);
        }

        public override int GetHashCode()
        {
            return Model.GetHashCode();
        }
    }
}
