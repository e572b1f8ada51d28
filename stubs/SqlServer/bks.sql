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
