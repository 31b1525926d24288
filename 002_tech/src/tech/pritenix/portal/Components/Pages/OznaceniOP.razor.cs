/*
 * Renders a block of labelled text fields from the bound OznaceniItem, and renders nothing unless
 * at least one of nine fields has non-whitespace text. HasAnyOPField is the gate checked before
 * any element is built. It tests the same nine fields that the body can show, so an item whose
 * fields are all blank never leaves an empty container. Once the block is shown, the five numbered
 * section headings always appear. Each field's paragraph, and the lettered sub-headings of section
 * 3, appear only when their fields have text. Every read of oznaceni goes through ?., so a null
 * item behaves like one with all fields blank.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PRITENIX.DATA;

namespace tech.pritenix.portal.Components.Pages
{
    public class COMPONENT_OznaceniOP : ComponentBase
    {
        /// <summary>
        /// The tree is built by hand, and each builder call carries a fixed sequence number that
        /// Blazor uses to match frames between renders. Numbers must stay unique and increasing in
        /// source order, so a new element needs numbers that keep that order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (HasAnyOPField)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "mt-3");
                // This valueless attribute is the scoped-CSS marker that ties the element to the
                // component's isolated stylesheet. Every element and markup string here carries
                // it, so a new element needs it too to get those styles.
                __builder.AddAttribute(2, "b-t3lhnof64c");
                __builder.AddMarkupContent(3, "<div class=\"text-sm font-bold mb-2\" b-t3lhnof64c>1. Ochranná pásma vod</div>");
                // A null oznaceni or whitespace-only text skips the paragraph. Only the text
                // paragraph is conditional, and the section heading above it was already written.
                if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_OP1))
                {
                    __builder.OpenElement(4, "p");
                    __builder.AddAttribute(5, "class", "db-field-value");
                    __builder.AddAttribute(6, "b-t3lhnof64c");
                    // AddContent encodes the field text, whereas AddMarkupContent inserts raw
                    // HTML. That is why database values go through AddContent and only the fixed
                    // headings use markup.
                    __builder.AddContent(7, oznaceni.MDB_OZNACENI_OP1);
                    __builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_OP2))
                {
                    __builder.OpenElement(8, "p");
                    __builder.AddAttribute(9, "class", "db-field-value");
                    __builder.AddAttribute(10, "b-t3lhnof64c");
                    __builder.AddContent(11, oznaceni.MDB_OZNACENI_OP2);
                    __builder.CloseElement();
                }
                __builder.AddMarkupContent(12, "<div class=\"text-sm font-bold mt-3 mb-2\" b-t3lhnof64c>2. Ochranné vzdálenosti – vodní organismy</div>");
                if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_POVRCH))
                {
                    __builder.OpenElement(13, "p");
                    __builder.AddAttribute(14, "class", "db-field-value");
                    __builder.AddAttribute(15, "b-t3lhnof64c");
                    __builder.AddContent(16, oznaceni.MDB_OZNACENI_POVRCH);
                    __builder.CloseElement();
                }
                __builder.AddMarkupContent(17, "<div class=\"text-sm font-bold mt-3 mb-2\" b-t3lhnof64c>3. Ochranné vzdálenosti – necílové organismy</div>");
                // Sub-heading A is written once if either SVAH field has text. For example, SVAH1
                // blank and SVAH2 "x" gives the heading plus one paragraph.
                if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_SVAH1) || !string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_SVAH2))
                {
                    __builder.AddMarkupContent(18, "<div class=\"ml-3 text-sm font-semibold italic mb-1\" b-t3lhnof64c>A. Vodní organismy</div>");
                    if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_SVAH1))
                    {
                        __builder.OpenElement(19, "p");
                        __builder.AddAttribute(20, "class", "db-field-value");
                        __builder.AddAttribute(21, "b-t3lhnof64c");
                        __builder.AddContent(22, oznaceni.MDB_OZNACENI_SVAH1);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_SVAH2))
                    {
                        __builder.OpenElement(23, "p");
                        __builder.AddAttribute(24, "class", "db-field-value");
                        __builder.AddAttribute(25, "b-t3lhnof64c");
                        __builder.AddContent(26, oznaceni.MDB_OZNACENI_SVAH2);
                        __builder.CloseElement();
                    }
                }
                if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_OKRAJ1))
                {
                    // Unlike A, sub-heading B depends on OKRAJ1 alone, so the heading and its
                    // paragraph appear or disappear together. The same holds for C with OKRAJ2.
                    __builder.AddMarkupContent(27, "<div class=\"ml-3 text-sm font-semibold italic mb-1\" b-t3lhnof64c>B. Necílové rostliny/členovci</div>\r\n            ");
                    __builder.OpenElement(28, "p");
                    __builder.AddAttribute(29, "class", "db-field-value");
                    __builder.AddAttribute(30, "b-t3lhnof64c");
                    __builder.AddContent(31, oznaceni.MDB_OZNACENI_OKRAJ1);
                    __builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_OKRAJ2))
                {
                    __builder.AddMarkupContent(32, "<div class=\"ml-3 text-sm font-semibold italic mb-1\" b-t3lhnof64c>C. Zranitelná skupina obyvatel</div>\r\n            ");
                    __builder.OpenElement(33, "p");
                    __builder.AddAttribute(34, "class", "db-field-value");
                    __builder.AddAttribute(35, "b-t3lhnof64c");
                    __builder.AddContent(36, oznaceni.MDB_OZNACENI_OKRAJ2);
                    __builder.CloseElement();
                }
                __builder.AddMarkupContent(37, "<div class=\"text-sm font-bold mt-3 mb-2\" b-t3lhnof64c>4. Riziko pro včely</div>");
                if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_VCELY))
                {
                    __builder.OpenElement(38, "p");
                    __builder.AddAttribute(39, "class", "db-field-value");
                    __builder.AddAttribute(40, "b-t3lhnof64c");
                    __builder.AddContent(41, oznaceni.MDB_OZNACENI_VCELY);
                    __builder.CloseElement();
                }
                __builder.AddMarkupContent(42, "<div class=\"text-sm font-bold mt-3 mb-2\" b-t3lhnof64c>5. Podzemní voda / půdní organismy</div>");
                if (!string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_POZEMEK))
                {
                    __builder.OpenElement(43, "p");
                    __builder.AddAttribute(44, "class", "db-field-value");
                    __builder.AddAttribute(45, "b-t3lhnof64c");
                    __builder.AddContent(46, oznaceni.MDB_OZNACENI_POZEMEK);
                    __builder.CloseElement();
                }
                // Closes the outer div opened at the start of the block, since every OpenElement
                // needs a matching CloseElement for the tree to stay balanced.
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Supplied by the parent component. It may be null, which hides the whole block through
        /// HasAnyOPField.
        /// </summary>
        [Parameter]
        public OznaceniItem oznaceni { get; set; }

        /// <summary>
        /// Returns true as soon as any field is non-blank, testing in this order: OP1, OP2, POVRCH,
        /// SVAH1, SVAH2, OKRAJ1, OKRAJ2, VCELY, POZEMEK. A non-blank field makes its if false,
        /// control falls out of the nest, and true is returned. For example, OP1 blank and OP2 "a"
        /// skips the rest and returns true.
        /// </summary>
        private bool HasAnyOPField
        {
            get
            {
                if (string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_OP1))
                {
                    if (string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_OP2))
                    {
                        if (string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_POVRCH))
                        {
                            if (string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_SVAH1))
                            {
                                if (string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_SVAH2))
                                {
                                    if (string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_OKRAJ1))
                                    {
                                        if (string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_OKRAJ2))
                                        {
                                            if (string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_VCELY))
                                            {
                                                // Reached only when the first eight fields are all
                                                // blank, so POZEMEK alone decides the result.
                                                return !string.IsNullOrWhiteSpace(oznaceni?.MDB_OZNACENI_POZEMEK);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
        }

        [Inject]
        private GlobalData _globalData { get; set; }
    }
}
