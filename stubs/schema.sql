-- Stand-in for the data layers' tables (DALIDENT, DALMISI, DALENSINOBASICO), with only the
-- columns that the library names. The document store creates its own tables on first use.
CREATE TABLE IF NOT EXISTS IdentAluno (
    Pk_IdentAluno INT AUTO_INCREMENT PRIMARY KEY,
    NumeroProcesso INT NOT NULL DEFAULT 0,
    NFiscal INT NOT NULL DEFAULT 0,
    OutroDocIdent VARCHAR(20) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS EscolasAgrupamento (
    CodigoEscolaMISI VARCHAR(20) NOT NULL,
    Activa BOOLEAN NOT NULL DEFAULT TRUE
);

CREATE TABLE IF NOT EXISTS Escolas_Misi (
    Cod_Escola INT NOT NULL,
    Agrup_Id INT NOT NULL,
    Freguesia VARCHAR(10) NOT NULL
);

CREATE TABLE IF NOT EXISTS EscolasPrivado_Misi (
    Codigo VARCHAR(20) NOT NULL
);

CREATE TABLE IF NOT EXISTS Turma (
    Pk_Turma INT AUTO_INCREMENT PRIMARY KEY,
    Fk_Escola INT NOT NULL,
    AnoLectivo INT NOT NULL
);

CREATE TABLE IF NOT EXISTS Matricula (
    Pk_Matricula INT AUTO_INCREMENT PRIMARY KEY,
    Fk_Aluno INT NOT NULL,
    Fk_Turma INT NOT NULL,
    Fk_SituacaoDaMatricula INT NOT NULL
);
