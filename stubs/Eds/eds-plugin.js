// Заглушка модуля ЭЦП браузера (криптоплагин недоступен): вместо подписи возвращает контрольную сумму
// подписываемого текста. Отдается nginx по адресу /eds/eds-plugin.js (scripts/start.sh).
var EdsPlugin = {
    sign: function (text) {
        var hash = 5381;
        for (var i = 0; i < text.length; i++) hash = ((hash << 5) + hash + text.charCodeAt(i)) >>> 0;
        return 'STUB' + hash.toString(16).toUpperCase();
    }
};
