/*
 * Builds the add/edit employee modal by hand with `RenderTreeBuilder`, with no Razor markup
 * involved. When `showModal` is true it renders a Bootstrap modal whose body is an `EditForm`
 * bound to `currentnhanvien`. Valid submission calls `SaveNhanVien`, and the close and cancel
 * buttons call `CloseModel`. `BuildFormContent` lays out the inputs, using `BuildTextField` for
 * the four text fields and `BuildChucVuOptions` for the position dropdown. A `ThemChucVu`
 * component is rendered after the modal whether or not the modal is shown.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;

namespace Admin.Components.Pages.QuanLyNhanVien
{
    public partial class ThemSuaNhanVien
    {
        /// <summary>
        /// The sequence numbers are fixed literals that Blazor's diff uses to match frames between
        /// renders. They must stay constant for a given call site and must not repeat within one
        /// method, or updates can be applied to the wrong element.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The "show d-block" classes and the translucent inline background display the modal
            // and its backdrop directly, with no Bootstrap JavaScript.
            if (showModal)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "modal fade show d-block");
                builder.AddAttribute(2, "tabindex", "-1");
                builder.AddAttribute(3, "style", "background-color: rgba(0,0,0,0.5);");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "modal-dialog modal-lg");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "modal-content");

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "modal-header");
                builder.OpenElement(10, "h5");
                builder.AddAttribute(11, "class", "modal-title");
                // The two branches use separate sequence numbers, 12 and 13, so switching between
                // add and edit mode is diffed as different content.
                if (isEdit)
                    builder.AddMarkupContent(12, "<div><i class=\"fas fa-edit me-2\"></i>Chỉnh sửa Nhân Viên</div>");
                else
                    builder.AddMarkupContent(13, "<div><i class=\"fas fa-plus me-2\"></i>Thêm nhân viên mới</div>");
                builder.CloseElement();
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "btn-close");
                // The header close button and the Cancel button further down both route through
                // `CloseModel`, so dismissing the dialog resets the form and notifies the parent.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "modal-body");
                builder.OpenComponent<EditForm>(22);
                builder.AddComponentParameter(23, "Model", currentnhanvien);
                // `OnValidSubmit` calls `SaveNhanVien` only after the form's validation passes, so
                // the data-annotation checks run before the manual checks in `SaveNhanVien`.
                builder.AddComponentParameter(24, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveNhanVien));
                // The lambda ignores the supplied `EditContext` and returns `BuildFormContent`,
                // which reads `currentnhanvien` directly.
                builder.AddComponentParameter(25, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Rendered on every pass with no parameters, outside the `showModal` condition.
            builder.OpenComponent<ThemChucVu>(148);
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // The validator is added first so that attribute rules on the DTO feed the summary
            // below and each field's message.
            builder.OpenComponent<DataAnnotationsValidator>(26);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(28);
            builder.AddComponentParameter(29, "class", "text-danger");
            builder.CloseComponent();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "row");
            // Each `BuildTextField` call restarts its sequence numbers at 0. Wrapping each call in
            // its own region gives it a separate numbering scope, so the four fields do not
            // collide with each other or with this method.
            builder.OpenRegion(33);
            BuildTextField(builder, "Họ *", "Nhập họ", currentnhanvien.Ho, value => currentnhanvien.Ho = value, () => currentnhanvien.Ho);
            builder.CloseRegion();
            builder.OpenRegion(48);
            BuildTextField(builder, "Tên *", "Nhập tên", currentnhanvien.Ten, value => currentnhanvien.Ten = value, () => currentnhanvien.Ten);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "row");
            builder.OpenRegion(65);
            BuildTextField(builder, "Số điện thoại *", "Nhập số điện thoại", currentnhanvien.Sdt, value => currentnhanvien.Sdt = value, () => currentnhanvien.Sdt);
            builder.CloseRegion();
            builder.OpenRegion(80);
            BuildTextField(builder, "Email *", "Nhập email", currentnhanvien.Gmail, value => currentnhanvien.Gmail = value, () => currentnhanvien.Gmail);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "mb-3");
            builder.AddMarkupContent(97, "<label class=\"form-label\">Ngày Sinh</label>");
            builder.OpenComponent<InputDate<DateTime>>(98);
            builder.AddComponentParameter(99, "class", "form-control");
            builder.AddComponentParameter(100, "Value", currentnhanvien.NgaySinh);
            // The `ValueChanged` callback writes the picked date back into the working copy, and
            // `ValueExpression` tells the form which field this is for validation.
            builder.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => currentnhanvien.NgaySinh = value));
            builder.AddComponentParameter(102, "ValueExpression", (Expression<Func<DateTime>>)(() => currentnhanvien.NgaySinh));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "mb-3");
            builder.AddMarkupContent(106, "<label class=\"form-label\">Chức vụ *</label>");
            // The value type is nullable to match `ChucVuId`. The options come from
            // `BuildChucVuOptions`, and the message component below uses the same expression so
            // errors appear under this select.
            builder.OpenComponent<InputSelect<Guid?>>(107);
            builder.AddComponentParameter(108, "class", "form-select");
            builder.AddComponentParameter(109, "Value", currentnhanvien.ChucVuId);
            builder.AddComponentParameter(110, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => currentnhanvien.ChucVuId = value));
            builder.AddComponentParameter(111, "ValueExpression", (Expression<Func<Guid?>>)(() => currentnhanvien.ChucVuId));
            builder.AddComponentParameter(112, "ChildContent", (RenderFragment)BuildChucVuOptions);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<Guid?>>(120);
            builder.AddComponentParameter(121, "For", (Expression<Func<Guid?>>)(() => currentnhanvien.ChucVuId));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "row");
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "col-md-6");
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "mb-3");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "form-check");
            builder.OpenComponent<InputCheckbox>(131);
            builder.AddComponentParameter(132, "class", "form-check-input");
            builder.AddComponentParameter(133, "Value", currentnhanvien.TrangThai);
            // The checkbox writes `TrangThai` straight into the working copy, so the active status
            // is saved with the rest of the form.
            builder.AddComponentParameter(134, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => currentnhanvien.TrangThai = value));
            builder.AddComponentParameter(135, "ValueExpression", (Expression<Func<bool>>)(() => currentnhanvien.TrangThai));
            builder.CloseComponent();
            builder.AddMarkupContent(137, "<label class=\"form-check-label\">Trạng thái hoạt động</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "d-flex justify-content-end");
            builder.OpenElement(141, "button");
            // Being `type="button"`, Cancel does not submit the form. The raw-markup Save button
            // is `type="submit"`, which triggers the `EditForm` submission.
            builder.AddAttribute(142, "type", "button");
            builder.AddAttribute(143, "class", "btn btn-secondary me-2");
            builder.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
            builder.AddMarkupContent(145, "<i class=\"fas fa-times me-2\"></i>Hủy");
            builder.CloseElement();
            builder.AddMarkupContent(147, "<button type=\"submit\" class=\"btn btn-primary\"><i class=\"fas fa-save me-2\"></i>Lưu</button>");
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one half-width column with a label, an `InputText` and its validation message. The
        /// same `field` expression serves as `ValueExpression` and as the message's `For`, so
        /// errors line up with the input. `value` supplies the current text and `setValue` writes
        /// edits back.
        /// </summary>
        private void BuildTextField(RenderTreeBuilder builder, string label, string placeholder, string value, Action<string> setValue, Expression<Func<string>> field)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-3");
            // The label text is inserted into the markup string as given.
            builder.AddMarkupContent(4, $"<label class=\"form-label\">{label}</label>");
            builder.OpenComponent<InputText>(5);
            builder.AddComponentParameter(6, "class", "form-control");
            builder.AddComponentParameter(7, "placeholder", placeholder);
            builder.AddComponentParameter(8, "Value", value);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(10, "ValueExpression", field);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(11);
            builder.AddComponentParameter(12, "For", field);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Always emits a placeholder option carrying `Guid.Empty` first, which is the value
        /// `SaveNhanVien` rejects, followed by one option per loaded position in list order. With
        /// an empty list only the placeholder appears. Reusing sequence numbers inside the loop is
        /// the normal pattern for repeated content.
        /// </summary>
        private void BuildChucVuOptions(RenderTreeBuilder builder)
        {
            builder.OpenElement(113, "option");
            builder.AddAttribute(114, "value", Guid.Empty);
            builder.AddMarkupContent(115, "-- Chức vụ --");
            builder.CloseElement();
            foreach (var chucVu in chucVus)
            {
                builder.OpenElement(116, "option");
                builder.AddAttribute(117, "value", chucVu.Id);
                builder.AddContent(118, chucVu.Ten);
                builder.CloseElement();
            }
        }
    }
}
