-- Заглушка базы системы «Бюджет» для МЦУБ: логины, пользователи, объекты и их настройки
-- (get_val/set_val/obj_id) с небольшим набором данных. Выполняется заглушкой SQL Server при старте.
create login budget with password = 'budget'
create login admin with password = 'admin'
GO
create table s_users (uid int, loginame varchar(128), name varchar(255))
insert into s_users (uid, loginame, name) values (5, 'budget', 'Бюджетный отдел')
insert into s_users (uid, loginame, name) values (1, 'admin', 'Администратор')

-- объекты системы (настройки, документы, отчеты)
create table s_objects (link int identity(1,1), code varchar(50), name varchar(255))
-- значения свойств объектов: uid is null - системное значение, иначе значение пользователя
create table object_props (object int, property varchar(50), uid int, value varchar(4000))

insert into s_objects (code, name) values ('NASTR_RASH_DATE', 'Дата расчета')
insert into s_objects (code, name) values ('NASTR_BEGIN_DATE', 'Начало периода')
insert into s_objects (code, name) values ('NASTR_END_DATE', 'Конец периода')
insert into object_props (object, property, uid, value) values (1, 'DATE_VALUE', null, '20261201')
insert into object_props (object, property, uid, value) values (2, 'DATE_VALUE', null, '20260101')
insert into object_props (object, property, uid, value) values (3, 'DATE_VALUE', null, '20261231')
GO
create function dbo.obj_id (@code varchar(50)) returns int
as
begin
	return (select link from s_objects where code = @code)
end
GO
-- значение свойства объекта: @user = 0 - значение текущего пользователя (если нет - системное), null - системное
create function dbo.get_val (@obj varchar(50), @prop varchar(50), @user int) returns varchar(4000)
as
begin
	declare @value varchar(4000), @link int
	set @link = dbo.obj_id(@obj)
	if @user is not null
		select @value = value from object_props where object = @link and property = @prop and uid = user_id()
	if @value is null
		select @value = value from object_props where object = @link and property = @prop and uid is null
	return isnull(@value, '')
end
GO
create procedure set_val @obj varchar(50), @prop varchar(50), @user int, @value varchar(4000)
as
begin
	declare @link int, @uid int
	set @link = dbo.obj_id(@obj)
	if @link is null
	begin
		raiserror('Объект %s не найден', 16, 1, @obj)
		return
	end
	if @user is not null set @uid = user_id()
	update object_props set value = @value where object = @link and property = @prop and isnull(uid, 0) = isnull(@uid, 0)
	if @@rowcount = 0
		insert into object_props (object, property, uid, value) values (@link, @prop, @uid, @value)
end
GO
-- ===== Отчеты, документы, печать, первичные образы, подпись =====
create table gate (object int, node_type varchar(50))
create table object_var (link int, code varchar(50), name varchar(255), object int, link_self int)
create table object_var_values (link_up int, property int, value varchar(4000))
create table print_nastr (var int, obj varchar(50), nastr varchar(50), value varchar(255), ftype varchar(1))
create table shabl_prop (shabl varchar(100), prop varchar(50), value varchar(255))
create table budget_lines (kbk varchar(20), name varchar(255), [plan] decimal(18,2))
create table budget_payments (kbk varchar(20), date datetime, summa decimal(18,2))
create table documents (link int, object int, number varchar(20), date datetime, summa decimal(18,2), corr_name varchar(255),
	purpose varchar(255), COPY_IMAGE int)
create table doc_fields (doc varchar(50), code varchar(50), name varchar(255), node_type varchar(50))
create table doc_signs (link int, signature text, ds_date datetime, uid int)
create table sys_link (RID uniqueidentifier, link int)
create table accstate_vars (link int, name varchar(255))
create table primary_images (Link int, linkdoc int, PATH varchar(255), FILENAME varchar(255), DATE datetime, USERS varchar(128), sig text)
GO
insert into s_objects (code, name) values ('SQUERY_REPORT', 'Формула шаблона отчета')
insert into s_objects (code, name) values ('QUERY_REPORT', 'Формула шаблона запроса')
insert into s_objects (code, name) values ('REP_BUDGET_EXEC', 'Исполнение бюджета')
insert into s_objects (code, name) values ('DOC_PAYORDER', 'Платежные поручения')
insert into s_objects (code, name) values ('DOC_CONTRACT', 'Договоры')
insert into s_objects (code, name) values ('DOCUMENTS_ACCSTATE', 'Выписки по счетам')
insert into accstate_vars (link, name) values (80, 'Остатки по лицевым счетам учреждений')
insert into accstate_vars (link, name) values (81, 'Остатки по счетам бюджета')
insert into accstate_vars (link, name) values (82, 'Остатки средств во временном распоряжении')
insert into gate (object, node_type) select link, 'NODE_DOC_SYS' from s_objects where code in ('DOC_PAYORDER', 'DOC_CONTRACT')

-- вариант отчета: шаблон задан формулой с настройкой печати EXEC, значение которой содержит ее имя
insert into object_var (link, code, name, object, link_self)
	values (1, 'VAR_BUDGET_EXEC', 'Исполнение бюджета на дату', dbo.obj_id('REP_BUDGET_EXEC'), 1)
insert into object_var_values (link_up, property, value) values (1, dbo.obj_id('SQUERY_REPORT'), '"budget" + EXEC')
insert into print_nastr (var, obj, nastr, value, ftype) values (1, null, 'ORG_NAME', 'Финансовое управление', 'C')
insert into print_nastr (var, obj, nastr, value, ftype) values (1, null, 'EXEC', '_exec', 'C')
insert into print_nastr (var, obj, nastr, value, ftype) values (null, 'DOC_PAYORDER', 'ORG_NAME', 'Финансовое управление', 'C')
insert into print_nastr (var, obj, nastr, value, ftype) values (null, 'DOC_CONTRACT', 'ORG_NAME', 'Финансовое управление', 'C')
insert into shabl_prop (shabl, prop, value) values ('budget_exec.xlt', 'ORIENTATION', 'LANDSCAPE')
insert into shabl_prop (shabl, prop, value) values ('payorder.xlt', 'ORIENTATION', 'PORTRAIT')

insert into budget_lines (kbk, name, [plan]) values ('0100', 'Общегосударственные вопросы', 1200000)
insert into budget_lines (kbk, name, [plan]) values ('0700', 'Образование', 5400000)
insert into budget_lines (kbk, name, [plan]) values ('1000', 'Социальная политика', 800000)
insert into budget_payments (kbk, date, summa) values ('0100', '20260115', 100000)
insert into budget_payments (kbk, date, summa) values ('0100', '20261110', 250000)
insert into budget_payments (kbk, date, summa) values ('0700', '20260620', 2700000)
insert into budget_payments (kbk, date, summa) values ('1000', '20261205', 40000)

-- документы: 25 платежных поручений и 2 договора; ссылки с 1001, чтобы не совпадать с вариантами отчетов
declare @i int, @payorder int
set @payorder = dbo.obj_id('DOC_PAYORDER')
set @i = 1
while @i <= 25
begin
	insert into documents (link, object, number, date, summa, corr_name, purpose, COPY_IMAGE)
		values (1000 + @i, @payorder, convert(varchar, @i), dateadd(day, @i, '20261101'), 1000 * @i + 0.5,
			case when @i % 2 = 0 then 'ООО "Ромашка"' else 'МБОУ СОШ №1' end, 'Оплата по счету ' + convert(varchar, @i),
			case when @i <= 3 then 1 else 0 end)
	set @i = @i + 1
end
insert into documents (link, object, number, date, summa, corr_name, purpose, COPY_IMAGE)
	values (2001, dbo.obj_id('DOC_CONTRACT'), 'Д-1', '20260301', 150000, 'ООО "Ромашка"', 'Поставка учебников', 0)
insert into documents (link, object, number, date, summa, corr_name, purpose, COPY_IMAGE)
	values (2002, dbo.obj_id('DOC_CONTRACT'), 'Д-2', '20260405', 98000, 'ИП Иванов', 'Ремонт кровли', 0)
insert into doc_signs (link, signature, ds_date, uid) values (1001, 'A1B2C3', '20261102', 5)

insert into doc_fields (doc, code, name, node_type) select code, 'NUMBER', 'Номер', 'DOCUMENT_FIELD' from s_objects where code in ('DOC_PAYORDER', 'DOC_CONTRACT')
insert into doc_fields (doc, code, name, node_type) select code, 'DATE', 'Дата', 'DOCUMENT_FIELD' from s_objects where code in ('DOC_PAYORDER', 'DOC_CONTRACT')
insert into doc_fields (doc, code, name, node_type) select code, 'SUMMA', 'Сумма', 'DOCUMENT_FIELD' from s_objects where code in ('DOC_PAYORDER', 'DOC_CONTRACT')
insert into doc_fields (doc, code, name, node_type) select code, 'CORR_NAME', 'Получатель', 'DOCUMENT_FIELD' from s_objects where code in ('DOC_PAYORDER', 'DOC_CONTRACT')
insert into doc_fields (doc, code, name, node_type) select code, 'PURPOSE', 'Назначение', 'DOCUMENT_FIELD' from s_objects where code in ('DOC_PAYORDER', 'DOC_CONTRACT')
insert into doc_fields (doc, code, name, node_type) select code, 'PRINT', 'Печать', 'DOCUMENT_ACTION' from s_objects where code in ('DOC_PAYORDER', 'DOC_CONTRACT')

insert into primary_images (Link, linkdoc, PATH, FILENAME, DATE, USERS, sig)
	values (1, 1001, 'scan_1001.txt', 'Скан платежного поручения 1.txt', '20261102 10:15:00', 'budget', 'A1B2C3')
insert into primary_images (Link, linkdoc, PATH, FILENAME, DATE, USERS, sig)
	values (2, 1001, 'contract_1001.txt', 'Договор к поручению 1.txt', '20261102 11:00:00', 'budget', null)

-- настройки печати: платежные поручения - новым способом (SQL_PRINT), договоры - старым (PRINT_SELECT_RECORDS_SQL)
insert into object_props (object, property, uid, value) values (dbo.obj_id('DOC_PAYORDER'), 'NASTR_XL_SHABLON', null, 'payorder')
insert into object_props (object, property, uid, value) values (dbo.obj_id('DOC_PAYORDER'), 'SQL_PRINT', null,
	'select d.number as NUMBER, convert(varchar, d.date, 104) as DATE, d.summa as SUMMA, d.corr_name as CORR_NAME, d.purpose as PURPOSE,
		case when exists (select * from doc_signs s where s.link = d.link) then ''Подписан ЭЦП'' else ''Отсутствует подпись.'' end as ecp
	from documents d inner join sys_link l on l.link = d.link where l.RID = @RID order by d.number')
insert into object_props (object, property, uid, value) values (dbo.obj_id('DOC_CONTRACT'), 'NASTR_XL_SHABLON', null, 'contract.xlt')
insert into object_props (object, property, uid, value) values (dbo.obj_id('DOC_CONTRACT'), 'PRINT_SELECT_RECORDS_SQL', null,
	'select d.number as NUMBER, d.corr_name as CORR_NAME, d.summa as SUMMA from documents d inner join [m.TempTable] t on t.link = d.link order by t.REC_ORDER')
GO
create procedure m_get_print_nastr @nVar int = null, @cObj varchar(50) = null
as
	select nastr, value, ftype from print_nastr where var = @nVar or obj = @cObj
GO
create procedure m_get_shabl_prop @cShabl varchar(100)
as
	select prop, value from shabl_prop where shabl = @cShabl
GO
-- данные варианта отчета; @cParams - строка параметров вида @dDate='ГГГГММДД'
create procedure m_exec_squery_var @nVar varchar(20), @cGroup varchar(50), @cFilter varchar(255), @cParams varchar(255)
as
begin
	declare @dDate datetime
	set @dDate = convert(datetime, substring(@cParams, charindex('''', @cParams) + 1, 8))
	if @nVar = '1'
		select l.kbk as [КБК], l.name as [Наименование], l.[plan] as [План],
			isnull((select sum(p.summa) from budget_payments p where p.kbk = l.kbk and p.date <= @dDate), 0) as [Исполнено]
		from budget_lines l order by l.kbk
end
GO
-- список объектов вида @cObjCode (при заданном @RID - только документы из sys_link)
create procedure LIST @cObjCode varchar(50), @VariantRID uniqueidentifier = null, @RID uniqueidentifier = null
as
begin
	if exists (select * from gate where object = dbo.obj_id(@cObjCode) and node_type = 'NODE_DOC_SYS')
		select d.link, d.number as NUMBER, d.date as DATE, d.summa as SUMMA, d.corr_name as CORR_NAME, d.purpose as PURPOSE,
			(select max(s.ds_date) from doc_signs s where s.link = d.link) as ds_date, d.COPY_IMAGE
		from documents d
		where d.object = dbo.obj_id(@cObjCode) and (@RID is null or exists (select * from sys_link l where l.RID = @RID and l.link = d.link))
		order by d.date desc
	else if @cObjCode = 'DOCUMENTS_ACCSTATE'
		select link, name from accstate_vars order by link
	else if @cObjCode in ('DOCUMENTS_0512884', 'DOCUMENTS_0531775')
	begin
		-- параметры варианта: период и основной счет
		declare @dBegin datetime, @dEnd datetime, @cAcc varchar(50)
		select @dBegin = [datetime] from sys_values where RID = @VariantRID and code = '@dDateBegin'
		select @dEnd = [datetime] from sys_values where RID = @VariantRID and code = '@dDateEnd'
		select @cAcc = [varchar] from sys_values where RID = @VariantRID and code = '@cBaccount'
		select r.link, r.date, r.baccount, r.bcorr, r.INCOME, r.EXPENSE, r.REST, r.RECEIPT, r.DISPOSAL
		from rem1 r
		where r.object = dbo.obj_id(@cObjCode)
			and (@RID is null or exists (select * from sys_link l where l.RID = @RID and l.link = r.link))
			and (@VariantRID is null or (r.date between @dBegin and @dEnd
				and (isnull(@cAcc, '') = '' or exists (select * from s_account a where a.link = r.baccount and a.account = @cAcc))))
		order by r.date
	end
end
GO
create procedure neo_get_objects_list @cObj varchar(50)
as
	select code, name, node_type from doc_fields where doc = @cObj
GO
-- тексты документов для подписи
create procedure SIGNGETTEXT @ObjCode varchar(50), @RID uniqueidentifier, @Mode varchar(10)
as
	select d.link, 'Документ №' + d.number + ' от ' + convert(varchar, d.date, 104) + ' на сумму ' + convert(varchar, d.summa)
		+ ', получатель ' + d.corr_name as text
	from documents d inner join sys_link l on l.link = d.link
	where l.RID = @RID and d.object = dbo.obj_id(@ObjCode)
GO
-- сохраняет подписи из временной таблицы @cTableLinks (link, signature), пустые подписи отклоняются
create procedure web_sign_DocsSign @cDocCode varchar(50), @cTableLinks varchar(100), @xmlLinks text = null
as
begin
	declare @signed int, @total int
	create table #signs (link int, signature text)
	exec('insert into #signs (link, signature) select link, signature from ' + @cTableLinks)
	set @total = @@rowcount
	insert into doc_signs (link, signature, ds_date, uid)
		select s.link, s.signature, getdate(), user_id() from #signs s
		inner join documents d on d.link = s.link and d.object = dbo.obj_id(@cDocCode)
		where isnull(convert(varchar(4000), s.signature), '') <> ''
	set @signed = @@rowcount
	drop table #signs
	select '<HTML><HEAD><META HTTP-EQUIV=CONTENT-TYPE CONTENT="TEXT/HTML; CHARSET=WINDOWS-1251"></HEAD><BODY>Подписано документов: '
		+ convert(varchar, @signed) + ' из ' + convert(varchar, @total) + '</BODY></HTML>' as htmlcode
end
GO
create procedure SET_GET_PRIMARY_IMAGE @cMode varchar(20), @linkdoc int
as
	if @cMode = 'list'
		select Link, PATH, FILENAME, DATE, USERS, sig from primary_images where linkdoc = @linkdoc order by DATE
GO
create procedure navigator_manage @cMode varchar(50)
as
	if @cMode = 'get_squery_user_variant'
		select o.name as sq_n, v.name as var_n, v.code as var_code
		from object_var v inner join s_objects o on o.link = v.object order by o.name
GO
-- ===== Выписки по счетам, контрольная панель, хранилище данных =====
create table s_account (link int, account varchar(20), name varchar(255), baccount int, state int)
create table s_corr (link int, sname varchar(255), name varchar(255))
create table T_Acc_Corr (account int, corr int)
create table T_Acc_Dict (account int, account_dict int)
create table T_Corr_Dict (corr int, corr_dict int)
create table refer (var int, dict varchar(50), record int)
create table accstate_fields (var int, field_data varchar(50), title varchar(100), input_mask varchar(20), order_number int)
create table acc_moves (account int, corr int, date datetime, number varchar(20), income decimal(18,2), outcome decimal(18,2))
create table Sys_Control_Corr_Acc (RID uniqueidentifier, account int, baccount int, corr int)
create table sys_values (RID uniqueidentifier, code varchar(50), [datetime] datetime, [varchar] varchar(255))
-- документы контрольной панели (отчеты 0512884 и выписки 0531775) со значениями показателей Data/ControlPanelRows.xml
create table rem1 (link int, object int, date datetime, baccount int, bcorr int, INCOME decimal(18,2), EXPENSE decimal(18,2),
	REST decimal(18,2), RECEIPT decimal(18,2), DISPOSAL decimal(18,2))
-- платежные документы, из которых сложены показатели
create table cp_docs (rem_link int, part int, [row] int, NUMBER varchar(20), DATE datetime, SUM_CALC decimal(18,2), corr_sname varchar(255),
	CACCOUNT varchar(20), CORR3_SNAME varchar(255), CACCOUNT3 varchar(20), cinc_list varchar(50), [exec] int)
GO
insert into s_objects (code, name) values ('DOCUMENTS_0512884', 'Отчеты о кассовых поступлениях и выбытиях')
insert into s_objects (code, name) values ('DOCUMENTS_0531775', 'Выписки из лицевого счета бюджета')

insert into s_account (link, account, name, baccount, state) values (1, '40204810000000000001', 'Единый счет бюджета', 1, 1)
insert into s_account (link, account, name, baccount, state) values (2, '40204810000000000002', 'Счет средств во временном распоряжении', 2, 1)
insert into s_account (link, account, name, baccount, state) values (3, '03231643000000001000', 'Лицевой счет школы', 1, 1)
insert into s_account (link, account, name, baccount, state) values (4, '03231643000000002000', 'Закрытый лицевой счет', 1, 0)
insert into s_corr (link, sname, name) values (1, 'УФК по области', 'Управление Федерального казначейства по области')
insert into s_corr (link, sname, name) values (2, 'МБОУ СОШ №1', 'Муниципальное бюджетное общеобразовательное учреждение СОШ №1')
insert into s_corr (link, sname, name) values (3, 'ООО "Ромашка"', 'Общество с ограниченной ответственностью "Ромашка"')
insert into T_Acc_Corr (account, corr) values (1, 1)
insert into T_Acc_Corr (account, corr) values (2, 1)
insert into T_Acc_Corr (account, corr) values (3, 2)
insert into T_Acc_Corr (account, corr) values (3, 3)
insert into T_Acc_Corr (account, corr) values (4, 2)
-- виды счетов и корреспондентов, которые показывает каждая выписка (accstate_vars)
insert into T_Acc_Dict (account, account_dict) values (1, 10)
insert into T_Acc_Dict (account, account_dict) values (2, 10)
insert into T_Acc_Dict (account, account_dict) values (3, 11)
insert into T_Acc_Dict (account, account_dict) values (4, 11)
insert into T_Corr_Dict (corr, corr_dict) values (1, 20)
insert into T_Corr_Dict (corr, corr_dict) values (2, 21)
insert into T_Corr_Dict (corr, corr_dict) values (3, 21)
insert into refer (var, dict, record) values (80, 'DICTIONARY_ACCOUNT_TYPE', 11)
insert into refer (var, dict, record) values (80, 'DICTIONARY_CORR_TYPE', 21)
insert into refer (var, dict, record) values (81, 'DICTIONARY_ACCOUNT_TYPE', 10)
insert into refer (var, dict, record) values (81, 'DICTIONARY_CORR_TYPE', 20)
insert into accstate_fields (var, field_data, title, input_mask, order_number) select link, 'checked', '', '', 0 from accstate_vars
insert into accstate_fields (var, field_data, title, input_mask, order_number) select link, 'DOC_DATE', 'Дата', '', 1 from accstate_vars
insert into accstate_fields (var, field_data, title, input_mask, order_number) select link, 'NUMBER', 'Документ', '', 2 from accstate_vars
insert into accstate_fields (var, field_data, title, input_mask, order_number) select link, 'INCOME', 'Поступило', '#,0.00', 3 from accstate_vars
insert into accstate_fields (var, field_data, title, input_mask, order_number) select link, 'OUTCOME', 'Выбыло', '#,0.00', 4 from accstate_vars
insert into acc_moves (account, corr, date, number, income, outcome) values (3, 2, '20261102', 'ПП-1', 50000, 0)
insert into acc_moves (account, corr, date, number, income, outcome) values (3, 2, '20261110', 'ПП-7', 0, 12500.50)
insert into acc_moves (account, corr, date, number, income, outcome) values (3, 2, '20261120', 'ПП-9 "аванс"', 0, 7300)
insert into acc_moves (account, corr, date, number, income, outcome) values (3, 2, '20261215', 'ПП-12', 20000, 0)
insert into acc_moves (account, corr, date, number, income, outcome) values (3, 3, '20261105', 'ПП-3', 0, 15000)

-- по дням с 01.11.2026 по 11.12.2026, для двух счетов бюджета: поступления (часть 1), выплаты (часть 2), остаток (часть 3)
declare @d int, @acc int, @date datetime, @link int, @rest decimal(18,2), @income decimal(18,2), @expense decimal(18,2)
set @acc = 1
while @acc <= 2
begin
	set @rest = 100000 * @acc
	set @d = 0
	while @d <= 40
	begin
		set @date = dateadd(day, @d, '20261101')
		set @link = 3000 + @d * 2 + @acc
		insert into cp_docs values (@link, 1, 1, 'Д' + convert(varchar, @link) + '-1', @date, 1000 * (@d + 1) * @acc, 'УФК по области', '40101810000000010001', 'Бюджет', '40204810000000000001', '18210102010011000110', 1)
		insert into cp_docs values (@link, 1, 1, 'Д' + convert(varchar, @link) + '-2', @date, 500 * (@d % 3 + 1), 'ИФНС №1', '40101810000000010002', 'Бюджет', '40204810000000000001', '18210601020041000110', 1)
		insert into cp_docs values (@link, 1, 1, 'Д' + convert(varchar, @link) + '-3', @date, 999, 'ИФНС №1', '40101810000000010002', 'Бюджет', '40204810000000000001', '18210601020041000110', 0)
		insert into cp_docs values (@link, 2, 1, 'Р' + convert(varchar, @link) + '-1', @date, 700 * (@d % 5 + 1), 'Бюджет', '40204810000000000001', 'МБОУ СОШ №1', '03231643000000001000', '', 1)
		select @income = sum(SUM_CALC) from cp_docs where rem_link = @link and part = 1 and [exec] <> 0
		select @expense = sum(SUM_CALC) from cp_docs where rem_link = @link and part = 2 and [exec] <> 0
		set @rest = @rest + @income - @expense
		insert into rem1 (link, object, date, baccount, bcorr, INCOME, EXPENSE, REST, RECEIPT, DISPOSAL)
			values (@link, dbo.obj_id('DOCUMENTS_0512884'), @date, @acc, 1, @income, @expense, @rest, null, null)
		-- выписки 0531775 - только по единому счету бюджета
		if @acc = 1
		begin
			insert into rem1 (link, object, date, baccount, bcorr, INCOME, EXPENSE, REST, RECEIPT, DISPOSAL)
				values (@link + 2000, dbo.obj_id('DOCUMENTS_0531775'), @date, @acc, 1, null, null, null, @income, @expense)
			insert into cp_docs select @link + 2000, part, case when part = 1 then 3 else 1 end,
				NUMBER, DATE, SUM_CALC, corr_sname, CACCOUNT, CORR3_SNAME, CACCOUNT3, cinc_list, [exec] from cp_docs where rem_link = @link
		end
		set @d = @d + 1
	end
	set @acc = @acc + 1
end
GO
create function dbo.ReferSelect (@nVar int, @cDict varchar(50), @nParent int) returns table
as
	return (select record from refer where var = @nVar and dict = @cDict)
GO
-- счета и корреспонденты, которые показывает выписка @var
create procedure dict_state_list @var int
as
	select a.account as CACCOUNT, c.sname as CORR_SNAME, c.name as CCORR, a.link as ACCOUNT, c.link as CORR
	from T_Acc_Corr t
	inner join s_account a on a.link = t.account
	inner join s_corr c on c.link = t.corr
	inner join T_Acc_Dict tad on tad.account = a.link
	inner join T_Corr_Dict tcd on tcd.corr = c.link
	inner join dbo.ReferSelect(@var, 'DICTIONARY_ACCOUNT_TYPE', null) atp on atp.record = tad.account_dict
	inner join dbo.ReferSelect(@var, 'DICTIONARY_CORR_TYPE', null) ctp on ctp.record = tcd.corr_dict
	where a.state = 1
	order by a.account, c.sname
GO
-- словарь счетов: дополнительные поля, соединения и условие передает вызывающий
create procedure Select_Dict_Account @nMode int, @nLink int, @cCode varchar(50), @cSearch varchar(255), @cFields varchar(4000),
	@cFrom varchar(4000), @cWhere varchar(4000), @cInto varchar(255), @GroupAccount int, @SumKindCode varchar(50)
as
begin
	declare @sql varchar(8000)
	set @sql = 'select a.account as CACCOUNT, a.baccount as BACCOUNT, a.link as ACCOUNT, c.link as CORR, ' + @cFields
		+ ' from T_Acc_Corr t inner join s_account a on a.link = t.account inner join s_corr c on c.link = t.corr '
		+ @cFrom + ' where a.link = ' + convert(varchar, @nLink) + ' and ' + @cWhere
	exec(@sql)
end
GO
-- выписка: с @RID - движение по счетам из Sys_Control_Corr_Acc на дату @cEndDate, без него - поля выписки и ее название
create procedure AccStateShow @RID uniqueidentifier = null, @nLink int, @cEndDate varchar(8) = null, @nAccount int = null, @nEBudget int = null
as
begin
	if @RID is not null
		select 0 as [checked], convert(varchar, m.date, 104) as DOC_DATE, m.number as NUMBER, m.income as INCOME, m.outcome as OUTCOME
		from acc_moves m inner join Sys_Control_Corr_Acc s on s.account = m.account and s.corr = m.corr
		where s.RID = @RID and m.date <= convert(datetime, @cEndDate)
		order by m.date
	else
	begin
		select field_data, title, input_mask, order_number from accstate_fields where var = @nLink order by order_number
		select name as var_name from accstate_vars where link = @nLink
	end
end
GO
create procedure SYS_VALUES_INSERT @RID uniqueidentifier, @Code varchar(50), @datetime datetime = null, @varchar varchar(255) = null
as
	insert into sys_values (RID, code, [datetime], [varchar]) values (@RID, @Code, @datetime, @varchar)
GO
create procedure SYS_VALUES_DELETE @RID uniqueidentifier, @Codes varchar(4000)
as
	delete from sys_values where RID = @RID and charindex(',' + code + ',', ',' + @Codes + ',') > 0
GO
create procedure sys_link_delete @RID uniqueidentifier
as
	delete from sys_link where RID = @RID
GO
-- отчеты 0512884 (r1) с условием @cWhere_Add
create procedure D0512884_SELECT @cWhere_Add varchar(4000)
as
begin
	declare @sql varchar(8000)
	set @sql = 'select R1.link, R1.date from rem1 R1 where R1.object = ' + convert(varchar, dbo.obj_id('DOCUMENTS_0512884'))
		+ ' and ' + @cWhere_Add + ' order by R1.date'
	exec(@sql)
end
GO
-- документы, из которых сложен показатель (часть, строка) отчета на дату
create procedure D0512884_SELECT_DOCS @dDate datetime, @nBaccount int, @nBCorr int, @nPart int, @nRow int, @nLink int
as
begin
	declare @link int
	select @link = link from rem1 where object = dbo.obj_id('DOCUMENTS_0512884') and date = @dDate and baccount = @nBaccount and bcorr = @nBCorr
	select NUMBER, DATE, SUM_CALC, corr_sname, CACCOUNT, CORR3_SNAME, CACCOUNT3, cinc_list, [exec]
	from cp_docs where rem_link = @link and part = @nPart and [row] = @nRow order by NUMBER
end
GO
create procedure D0531775_SELECT_DOCS @dDate datetime, @nBaccount int, @nBCorr int, @nPart int, @nRow int, @nLink int
as
begin
	declare @link int
	select @link = link from rem1 where object = dbo.obj_id('DOCUMENTS_0531775') and date = @dDate and baccount = @nBaccount and bcorr = @nBCorr
	select NUMBER, DATE, SUM_CALC, corr_sname as corr1_n_ex, CACCOUNT, CORR3_SNAME as corr2_n_ex, CACCOUNT3, cinc_list, [exec]
	from cp_docs where rem_link = @link and part = @nPart and [row] = @nRow order by NUMBER
end
GO
-- диаграмма хранилища данных: параметры диаграммы и исполнение бюджета по разделам на дату
create procedure dwh_budget_chart @p_date varchar(8)
as
begin
	select 'name_chart' as fieldName, 'Исполнение бюджета на ' + convert(varchar, convert(datetime, @p_date), 104) as fieldValue
	union all select 'type_chart', 'column'
	union all select 'x', 'name'
	union all select 'y', 'fact@#$plan'
	union all select 'x_title', 'Раздел'
	union all select 'y_title', 'Исполнено, руб.@#$План, руб.'
	select l.name, convert(float, isnull((select sum(p.summa) from budget_payments p where p.kbk = l.kbk and p.date <= convert(datetime, @p_date)), 0)) as fact
	from budget_lines l order by l.kbk
end
GO
