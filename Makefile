# Builds the SQL Server stand-in (stubs/SqlServer) and the tests with mcs; starts the service on
# http://127.0.0.1:8080/ETS.asmx (stand-in on 127.0.0.1:14330, as Web.config's strCon says).
# make start [DATA=data.sql ...]   make stop   make test
RUN = $(CURDIR)/run
DB = $(RUN)/EDT.db
DATA =

build/SqlServer.exe: stubs/SqlServer/*.cs
	mkdir -p build && mcs -nologo -out:$@ -r:System.Data -r:Mono.Data.Sqlite $^

build/EtsTests.exe: tests/*.cs
	mkdir -p build && mcs -nologo -out:$@ -r:System.Xml -r:System.Data $^

start: build/SqlServer.exe stop
	mkdir -p $(RUN)
	mono build/SqlServer.exe 14330 $(DB) src/ETS/App_Data/ETS.sql $(DATA) > $(RUN)/sql.log 2>&1 & echo $$! > $(RUN)/sql.pid
	fastcgi-mono-server4 /applications=/:$(CURDIR)/src/ETS /socket=tcp:127.0.0.1:9000 > $(RUN)/fastcgi.log 2>&1 & echo $$! > $(RUN)/fastcgi.pid
	nginx -p $(RUN) -c $(CURDIR)/nginx.conf -g 'pid $(RUN)/nginx.pid; error_log $(RUN)/nginx.log;'
	for i in $$(seq 90); do curl -sf -o /dev/null 'http://127.0.0.1:8080/ETS.asmx?WSDL' && break; sleep 1; done
	@curl -sf -o /dev/null 'http://127.0.0.1:8080/ETS.asmx?WSDL' && echo 'ETSWebService: http://127.0.0.1:8080/ETS.asmx'

stop:
	-for p in nginx fastcgi sql; do [ -f $(RUN)/$$p.pid ] && kill $$(cat $(RUN)/$$p.pid); rm -f $(RUN)/$$p.pid; done; sleep 1

test: build/EtsTests.exe
	rm -f $(RUN)/test.db
	LC_ALL=tr_TR.UTF-8 $(MAKE) start DB=$(RUN)/test.db DATA=tests/data.sql
	mono build/EtsTests.exe; status=$$?; $(MAKE) stop; exit $$status

.PHONY: start stop test
