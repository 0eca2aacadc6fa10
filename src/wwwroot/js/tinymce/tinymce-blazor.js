// Binds TinyMCE (window.tinymce, from tinymce.min.js) to the editors of TinyMce4HtmlEditor and
// reports their content back to the component.
window.tinymceBlazor = {
    init: function (element, component) {
        if (!window.tinymce) return;
        window.tinymce.init({
            target: element,
            setup: function (editor) {
                editor.on('change', function () {
                    component.invokeMethodAsync('OnEditorChanged', editor.getContent());
                });
            }
        });
    }
};
